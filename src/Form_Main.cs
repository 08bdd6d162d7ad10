/*
 * Shows pages from a single packed database file, Wikipedia.wi, in an embedded web browser. At
 * load it reads a header of counts and derives the offsets of the title list, keyword list, offset
 * tables and compressed page and image data. To show a page, it decompresses the page into an HTML
 * folder beside the executable, copies the page's JPEG images out beside it, and points the
 * browser at the file. Links clicked in the browser are intercepted in the Navigating handler,
 * which routes them to page extraction or to a keyword search that writes its own results page.
 * Every read goes through one shared FileStream and BinaryReader, and each read seeks first.
 */
using System;
using System.Reflection;
using System.Text;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

using SevenZip.Compression.LZMA;

namespace Wikipedia
{
	/// <summary>
	/// Main window holding the browser, a status label and the menu; it also holds all database
	/// state.
	/// </summary>
	public class Form_Main : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.WebBrowser Web;
		private System.Windows.Forms.MenuItem Menu_Exit;
		private System.Windows.Forms.Label Label_Info;
		private System.Windows.Forms.MenuItem Menu_Home;
		private System.Windows.Forms.MenuItem Menu_Menu;
		private System.Windows.Forms.MenuItem Menu_Subjects;
		private System.Windows.Forms.MenuItem Menu_Titles;
		private System.Windows.Forms.MenuItem Menu_Search;
		private System.Windows.Forms.MenuItem Menu_Random;

		//Database file
		public string					AWikipediaFile;
		/// <summary>
		/// Folder of extracted pages, images and generated help, search and stylesheet files; the
		/// browser only ever loads files from here.
		/// </summary>
		public string					AWikipediaDirectory;
		/// <summary>
		/// File name of the page last handed to the browser, so the Navigating handler can let that
		/// load through instead of extracting the page again.
		/// </summary>
		public string					ANavigate;

		/// <summary>
		/// Opened once at startup and never closed here; every lookup seeks on this stream before
		/// reading through the reader below.
		/// </summary>
		public FileStream				AWikipediaFileStream;
		public BinaryReader				AWikipediaReader;


        /// <summary>
        /// Eight header counts read in this order from byte 220, so the header ends at byte 252.
        /// That is where the title list begins.
        /// </summary>
        public uint                     cKey;
		public uint						cHTM;
		public uint						cJPG;
		public uint						cKeyW;
		public uint						cHTMW;
		public uint						cJPGW;
		public uint                     cTitleL;
		public uint                     cKeyL;
		/// <summary>
		/// Absolute file offsets derived from the header: the tables at KeyHead, PageHead and
		/// JPGHead hold consecutive uint32 offsets, each relative to the matching Body start.
		/// </summary>
		public uint						uBeforeKeyHead;
		public uint						uBeforeKeyBody;
		public uint						uBeforePageHead;
		public uint						uBeforePageBody;
		public uint						uBeforeJPGHead;
		public uint						uBeforeJPGBody;

        /// <summary>
        /// Backtick-separated lists loaded lazily by wikipedia_searchinit; the search indexes
        /// titles by page number plus one.
        /// </summary>
        public string[]                 List_Titles;
        public string[]                 List_Keywords;
        /// <summary>
        /// Set once the two lists have been read, so later searches reuse them instead of rereading
        /// the file.
        /// </summary>
        public bool                     bInitializated;

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			
			base.Dispose(disposing);
		}
		
		private void InitializeComponent() {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.Menu_Exit = new System.Windows.Forms.MenuItem();
            this.Web = new System.Windows.Forms.WebBrowser();
            this.Label_Info = new System.Windows.Forms.Label();
            this.Menu_Home = new System.Windows.Forms.MenuItem();
            this.Menu_Menu = new System.Windows.Forms.MenuItem();
            this.Menu_Search = new System.Windows.Forms.MenuItem();
            this.Menu_Subjects = new System.Windows.Forms.MenuItem();
            this.Menu_Titles = new System.Windows.Forms.MenuItem();
            this.Menu_Random = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.Menu_Menu);
            this.mainMenu1.MenuItems.Add(this.Menu_Subjects);
            this.mainMenu1.MenuItems.Add(this.Menu_Titles);
            this.mainMenu1.MenuItems.Add(this.Menu_Search);
            // 
            // Menu_Exit
            // 
            this.Menu_Exit.Text = "Exit";
            this.Menu_Exit.Click += new System.EventHandler(this.Menu_Exit_Click);
            // 
            // Web
            // 
            this.Web.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Web.Location = new System.Drawing.Point(0, 0);
            this.Web.Name = "Web";
            this.Web.Size = new System.Drawing.Size(240, 268);
            this.Web.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.Web_Navigating);
            // 
            // Label_Info
            // 
            this.Label_Info.BackColor = System.Drawing.SystemColors.Control;
            this.Label_Info.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.Label_Info.Location = new System.Drawing.Point(0, 249);
            this.Label_Info.Name = "Label_Info";
            this.Label_Info.Size = new System.Drawing.Size(240, 19);
            this.Label_Info.Text = "Info";
            this.Label_Info.Visible = false;
            // 
            // Menu_Home
            // 
            this.Menu_Home.Text = "Help";
            this.Menu_Home.Click += new System.EventHandler(this.Menu_Home_Click);
            // 
            // Menu_Menu
            // 
            this.Menu_Menu.MenuItems.Add(this.Menu_Home);
            this.Menu_Menu.MenuItems.Add(this.Menu_Random);
            this.Menu_Menu.MenuItems.Add(this.Menu_Exit);
            this.Menu_Menu.Text = "Menu";
            // 
            // Menu_Search
            // 
            this.Menu_Search.Text = "Search";
            this.Menu_Search.Click += new System.EventHandler(this.Menu_Search_Click);
            // 
            // Menu_Subjects
            // 
            this.Menu_Subjects.Text = "Subjects";
            this.Menu_Subjects.Click += new System.EventHandler(this.Menu_Subjects_Click);
            // 
            // Menu_Titles
            // 
            this.Menu_Titles.Text = "Titles";
            this.Menu_Titles.Click += new System.EventHandler(this.Menu_Titles_Click);
            // 
            // Menu_Random
            // 
            this.Menu_Random.Text = "Random";
            this.Menu_Random.Click += new System.EventHandler(this.Menu_Random_Click);
            // 
            // Form_Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.Label_Info);
            this.Controls.Add(this.Web);
            this.Menu = this.mainMenu1;
            this.Name = "Form_Main";
            this.Text = "Pocket Wikipedia";
            this.Load += new System.EventHandler(this.Form_Main_Load);
            this.ResumeLayout(false);

        }
		
		public Form_Main()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}


		void Form_Main_Load(object sender, System.EventArgs e)
		{
			wikipedia_initializate();
		}
		
		/// <summary>
		/// Resolves paths next to the executable, checks the database exists, opens it and computes
		/// the section offsets. It then writes the stylesheet and shows help. A missing file or a
		/// read error shows a critical message and requests exit.
		/// </summary>
		private void wikipedia_initializate()
		{
			try
			{
				AWikipediaFile		= Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\Wikipedia.wi";
				AWikipediaDirectory	= Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\HTML\\";

				if (!Directory.Exists(AWikipediaDirectory))
				{
					Directory.CreateDirectory(AWikipediaDirectory);
				}
				if(!File.Exists(AWikipediaFile))
				{
					MessageBox.Show("Wikipedia database file Wikipedia.wi does not exists!", "Critical Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					Application.Exit();
					return;
				}

				// Full cleanup empties the HTML folder except wikipedia.css, so no page or search
				// result from an earlier run survives.
				wikipedia_cleanup(true);

				AWikipediaFileStream	= new FileStream(AWikipediaFile, FileMode.Open, FileAccess.Read);

				AWikipediaFileStream.Seek(220, SeekOrigin.Begin);
				AWikipediaReader	= new BinaryReader(AWikipediaFileStream);

				// The reader continues from position 220 set by the Seek above, consuming 32
				// bytes.
				cKey				= AWikipediaReader.ReadUInt32();
				cHTM				= AWikipediaReader.ReadUInt32();
				cJPG				= AWikipediaReader.ReadUInt32();
				cKeyW				= AWikipediaReader.ReadUInt32();
				cHTMW				= AWikipediaReader.ReadUInt32();
				cJPGW				= AWikipediaReader.ReadUInt32();
                cTitleL             = AWikipediaReader.ReadUInt32();
                cKeyL               = AWikipediaReader.ReadUInt32();

				// Layout after the header: titles (cTitleL bytes), keywords (cKeyL), keyword page
				// lists (cKeyW), then three offset tables of cKey+1, cHTM+1 and cJPG+1 entries,
				// then page data (cHTMW bytes) and image data.
				uBeforeKeyHead		= 252 + cTitleL + cKeyL + cKeyW;	
				uBeforeKeyBody		= 252 + cTitleL + cKeyL;	
				
				// Example: cTitleL=100, cKeyL=50, cKeyW=40, cKey=9 gives KeyHead 442 and PageHead
				// 442+40=482; with cHTM=19 and cJPG=4, JPGHead is 562 and PageBody 582.
				uBeforePageHead		= 252 + cTitleL + cKeyL + cKeyW + (cKey + 1) * 4;
				uBeforePageBody		= 252 + cTitleL + cKeyL + cKeyW + (cKey + 1) * 4 +  (cHTM + 1) * 4 + (cJPG + 1) * 4;

				uBeforeJPGHead		= 252 + cTitleL + cKeyL + cKeyW + (cKey + 1) * 4 +  (cHTM + 1) * 4;
				// Image data follows all page data, so its base is PageBody plus the total page
				// byte count cHTMW.
				uBeforeJPGBody		= 252 + cTitleL + cKeyL + cKeyW + (cKey + 1) * 4 +  (cHTM + 1) * 4 + (cJPG + 1) * 4 + cHTMW;
				
			}
			catch
			{
				MessageBox.Show("Could not initializate Wikipedia", "Critical Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Application.Exit();
			}
			
			wikipedia_writecss();
				
			wikipedia_help();
		}
		
		/// <summary>
		/// Regenerates help.html on each call and shows it; if writing fails, page 2670.htm is
		/// opened from the database instead.
		/// </summary>
		private void wikipedia_help()
		{

			try
			{
				string				ADestinationFile	= AWikipediaDirectory + "help.html";

				
				StreamWriter		AWriterDestinationFile	= File.CreateText(ADestinationFile);

				
				string				ABuffer	= "<html lang=en xml:lang=en xmlns='http://www.w3.org/1999/xhtml'>" +
							    				"<head>" +
							    				"<meta content='text/html; charset=utf-8' http-equiv='Content-Type'>" +
							    				"<link rel='stylesheet' href='wikipedia.css' type='text/css'>" +
							    				"</head>" +
						    				    "<body>" +
						    				    "<center><h2>Pocket Wikipedia</h2></center>" +
						    				    "<br>" +
                                                "<br>" +
												"Thank you for using Pocket Wikipedia, hand-checked selection from Wikipedia which is about the " +
												"size of a fifteen volume encyclopaedia (24,000 images and 14 million words)" +
												"<br>" +
												"<br>" +
												"The selection was made by <a href='http://schools-wikipedia.org/Schoolswikipedia.org'>Schools Wikipedia</a>" +
												" and is available for download <a href='http://www.soschildrensvillages.org.uk/charity-news/wikipedia-for-schools.htm'>here</a>. " +
						    				    "This PocketPC application it's a freeware software, works on " +
						    				    "Windows Mobile 5, 6 and above and it's available on <a href='http://www.pocketapps.example/pocket-wikipedia/pocket.html' title='Click to navigate to www.pocketapps.example'>pocketapps.example</a> website. " +
						    				    "Check this site for additional help, updates, and other OS versions of Pocket Wikipedia." +
						    				    "<br>" +
						    				    "<br>" +
						    				    "If you find this application usefully please post links in forums, blogs, web pages, etc. to the application website " +
						    				    "<a href='http://www.pocketapps.example/pocket-wikipedia/'>www.pocketapps.example/pocket-wikipedia</a> to help other people to find this great free " +
						    				    "resource. Thank you." +
						    				    "<br>" +
						    				    "<br>" +
						    				    "Author: Alex Sample" +
						    				    "<br>" +
						    				    "Dedicated to my gril - Jane" ;

				AWriterDestinationFile.Write( ABuffer);
				
				AWriterDestinationFile.Close();
				
				Web.Navigate(new System.Uri(ADestinationFile));
			}
			catch
			{
						wikipedia_navigate("2670.htm");
			}

			
		}
		
		/// <summary>
		/// Writes the stylesheet that every generated and extracted page links to, only when it is
		/// not already present; cleanup never deletes it.
		/// </summary>
		public void wikipedia_writecss()
		{
			try
			{
				string                      ADestinationFile        = AWikipediaDirectory + "wikipedia.css";
                string                      ABuffer = "";

				StreamWriter				AWriterDestinationFile;

                if (File.Exists(ADestinationFile))
                {
                    return;
                }

                AWriterDestinationFile		= File.CreateText(ADestinationFile);

				ABuffer					= 	"body {color: black;margin: 1;padding: 0;}\n" +
											"table {font-size: 100%;color: black;background-color: white;}\n" +
											"a {text-decoration: none;color: #002bb8;background: none;}\n" +
											"a:visited {color: #5a3696;}\n" +
											"a:active {color: #faa700;}\n" +
											"a:hover {text-decoration: underline;}\n" +
											"a.stub {color: #772233;}\n" +
											"img {border: none;vertical-align: middle;}\n" +
											"p {margin: .4em 0 .5em 0;line-height: 1.5em;}\n" +
											"p img {margin: 0;}\n" +
											"hr {height: 1px;color: #aaa;background-color: #aaa;border: 0;margin: .2em 0 .2em 0;}\n" +
											"h1, h2, h3, h4, h5, h6 {color: black;background: none;font-weight: normal;margin: 0;border-bottom: 1px solid #aaa;}\n" +
											"ul {line-height: 1.5em;list-style-type: square;margin: .3em 0 0 1.5em;padding: 0;}\n" +
											"ol {line-height: 1.5em;margin: .3em 0 0 3.2em;padding: 0;}\n" +
											"li {margin-bottom: .1em;}\n" +
											"dt {font-weight: bold;margin-bottom: .1em;}\n" +
											"dl {margin-top: .2em;margin-bottom: .5em;}\n" +
											"dd {line-height: 1.5em;margin-left: 2em;margin-bottom: .1em;}\n" ;

				AWriterDestinationFile.Write(		ABuffer);
				
				AWriterDestinationFile.Close();
				
				Web.Navigate(new System.Uri(ADestinationFile));
			}
			catch
			{
			}

			
		}

		/// <summary>
		/// Shows a progress text in the bottom label; an empty string hides the label. Refresh
		/// repaints at once, because the steps that follow run on the UI thread.
		/// </summary>
		private void wikipedia_message(string sMessage)
		{
			Label_Info.Text		= sMessage;
			Label_Info.Refresh();

			Label_Info.Visible = (sMessage != "");
		}

		/// <summary>
		/// Extracts one page, named like "12.htm", from the database into the HTML folder, unpacks
		/// its images, then navigates the browser to it. Any failure shows an error, and the
		/// browser stays where it is.
		/// </summary>
		private void wikipedia_navigate(string Page)
		{

			// Partial cleanup deletes the previous page and its images but keeps search.html,
			// about.html and the stylesheet.
			wikipedia_cleanup(false);
			
			wikipedia_message("Retriving data...");
			
			Label_Info.Refresh();
			
			
			string					ADestinationFile	= AWikipediaDirectory + Page;
			
			// Any failure here is reported, and the browser stays where it is.
			try
			{
				uint							uLocation;
				uint							uLocationNext;

				// Strips the four-character ".htm" suffix; "12.htm" gives 12, so a name that is
				// not numeric lands in the catch.
				int								iPageNr	= int.Parse(Page.Substring(0, Page.Length - 4));

				// Table entries n and n+1 bound page n: for page 12 the reader reads the uint32s
				// at PageHead+48 and PageHead+52, and the byte count is their difference.
				AWikipediaFileStream.Seek(uBeforePageHead + iPageNr * 4, SeekOrigin.Begin);
				
				uLocation		= AWikipediaReader.ReadUInt32();
				uLocationNext	= AWikipediaReader.ReadUInt32();
				AWikipediaFileStream.Seek(uBeforePageBody + uLocation, SeekOrigin.Begin);
				
				byte[]			ABuf	= AWikipediaReader.ReadBytes((int)(uLocationNext - uLocation));

				wikipedia_message("Uncompressing file...");
				// Page bodies are stored LZMA-compressed; the decompressed bytes are both written
				// to disk and scanned for images.
				ABuf			=  SevenZipHelper.Decompress(ABuf);

				using (FileStream	AFileOutPage = new FileStream(ADestinationFile, FileMode.Create))
				{
					AFileOutPage.Write(ABuf, 0, ABuf.Length);
					AFileOutPage.Close();
				}

				
				wikipedia_message("Searching images...");
				wikipedia_downloadimages(ABuf);
			}
			catch
			{
				wikipedia_message("");
				MessageBox.Show("Could not open " + Page, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			wikipedia_message("Displaying content...");

			// Set before navigating, so the Navigating event this raises matches ANavigate and
			// loads the file normally.
			ANavigate	= Page;
			Web.Navigate(new System.Uri(ADestinationFile));

			wikipedia_message("");
		}


		/// <summary>
		/// Scans page HTML for img tags and copies each numbered .jpg out of the database into the
		/// HTML folder, so the page's relative src paths resolve. Errors stop the scan silently and
		/// the page still shows.
		/// </summary>
		private void wikipedia_downloadimages(byte[] bBuf)
		{
			try
			{
                wikipedia_message("Searching images...");

				string					sBuff		= Encoding.UTF8.GetString(bBuf, 0, bBuf.Length);
				while (sBuff.IndexOf("<img ") > -1)
				{
					// Drops everything up to the tag, so the loop condition moves on to the next
					// img on each pass.
					sBuff						= sBuff.Substring(sBuff.IndexOf("<img ") + 4);
					
					int							iPozStart;
					uint						uPozStart, uPozEnd;
					iPozStart					= sBuff.IndexOf("src=\"");
					// When src=" is not found (index -1), the text is left as is and the name is
					// taken up to the next quote.
					if (iPozStart > 0)
					{
						sBuff					= sBuff.Substring(iPozStart + 5);
					}

					string						sImgSrc		= sBuff.Substring(0, sBuff.IndexOf("\""));
					if (Path.GetExtension(sImgSrc) == ".jpg")
					{
						wikipedia_message("Unpacking " + sImgSrc + "...");
						// Image names are numbers: "57.jpg" becomes index 57, which selects table
						// entries 57 and 58 at JPGHead.
						sImgSrc					= sImgSrc.Substring(0, sImgSrc.Length - 4);
				
						iPozStart				= int.Parse(sImgSrc);
				
						AWikipediaFileStream.Seek(uBeforeJPGHead + iPozStart * 4, SeekOrigin.Begin);
						uPozStart				= AWikipediaReader.ReadUInt32();
						uPozEnd					= AWikipediaReader.ReadUInt32();
						// Images are stored uncompressed; an entry whose end is not after its
						// start, or whose size reaches 1000000 bytes, is skipped.
						if ((uPozStart < uPozEnd) && (uPozEnd - uPozStart) < 1000000)
						{
							AWikipediaFileStream.Seek(uBeforeJPGBody + uPozStart, SeekOrigin.Begin);
					
							bBuf					= AWikipediaReader.ReadBytes((int)(uPozEnd - uPozStart));

							using (FileStream	AFileOutImage = new FileStream(AWikipediaDirectory + sImgSrc + ".jpg", FileMode.Create))
							{
								AFileOutImage.Write(bBuf, 0, bBuf.Length);
								AFileOutImage.Close();
							}
						}
					}
				}
			}
			catch
			{
			}
		}
		
		
		/// <summary>
		/// Loads the title and keyword lists on the first call, writes the search form page if
		/// absent, and shows it. The form submits to command_find, which the Navigating handler
		/// intercepts.
		/// </summary>
		private void wikipedia_searchinit()
		{
			if (!bInitializated)
			{
				
				AWikipediaFileStream.Seek(252, SeekOrigin.Begin);
				byte[]				AInput;

				string				ABuffer	= "";
				AInput					= AWikipediaReader.ReadBytes ((int)cTitleL);
				ABuffer					= Encoding.UTF8.GetString(AInput, 0, AInput.Length);
				List_Titles			= ABuffer.Split('`');

                // Keywords directly follow the titles, so their start is 252 plus the title list
                // length.
                AWikipediaFileStream.Seek(252 + cTitleL, SeekOrigin.Begin);
				AInput					= AWikipediaReader.ReadBytes ((int)cKeyL);
				ABuffer					= Encoding.UTF8.GetString(AInput, 0, AInput.Length);
				List_Keywords			= ABuffer.Split('`');
			}
			bInitializated	= true;

			string						sCommandFile	= AWikipediaDirectory + "search.html";
			if (!File.Exists(sCommandFile))
			{
				StreamWriter				AWriterFile		= File.CreateText(sCommandFile);

				string						ABuffer			= "<html lang=en xml:lang=en xmlns='http://www.w3.org/1999/xhtml'>" +
												    			"<head>" +
											    				"<meta content='text/html; charset=utf-8' http-equiv='Content-Type'>" +
												    			"<link rel='stylesheet' href='wikipedia.css' type='text/css'>" +
											    				"</head>" +
										    				    "<center><h2>Pocket Wikipedia</h2></center>" +
										    				    "<br>" +
						    				    				"<center><form action=command_find><input type=text name=search_keyword>" +
										    				    "<input type=submit name=search_submit value='Go'></form></center>" +
										    				    "<center>Enter a keyword without accents.</center>" +
										    				    "<br>" +
										    				    "<br>" +
										    				    "The search is performed in document title and document keywords. Please enter " +
										    				    "a single keyword without spaces and without accents." ;

				AWriterFile.Write(ABuffer);

				AWriterFile.Close();
			}
			
			Web.Navigate(new System.Uri(sCommandFile));
		}
		
		/// <summary>
		/// Lowercases the keyword and finds exact matches in the keyword list. For each match it
		/// reads that keyword's list of uint16 page numbers and writes search.html with one link
		/// per page.
		/// </summary>
		private void wikipedia_search(string sSearch)
		{
			try
			{
				sSearch						= sSearch.ToLower();
				
				string							sResult	= "";

				int								i;
                uint                            uPozS;
                uint                            uPozF;
                int                              iPoz;
                UInt16                           iPage;

				for (i = 0; i < List_Keywords.Length - 1; i++)
				{
					if (List_Keywords[i] == sSearch)
					{
                        // The two uint32s read here bound this keyword's page list inside the
                        // KeyBody area.
                        AWikipediaFileStream.Seek(uBeforeKeyHead + (i - 2) * 4, SeekOrigin.Begin);
				
						uPozS					= AWikipediaReader.ReadUInt32();
						uPozF					= AWikipediaReader.ReadUInt32();
						AWikipediaFileStream.Seek(uBeforeKeyBody + uPozS, SeekOrigin.Begin);
				
						// Each entry is two bytes, so offsets 10 and 16 yield three page numbers.
						for (iPoz = 0; iPoz < uPozF - uPozS; iPoz = iPoz + 2)
						{
							iPage				= AWikipediaReader.ReadUInt16();
							// Page n links to "n.htm", which the Navigating handler extracts when
							// clicked; its title is List_Titles[n+1].
							sResult				= sResult + "<li><a href='" + iPage + ".htm'>" + List_Titles[iPage + 1] + "</a></li>";
						}
					}
				}
				
				if (sResult == "")
				{
					sResult						= "No results for " + sSearch;
				}
				

				sResult							= 	"<html lang=en xml:lang=en xmlns='http://www.w3.org/1999/xhtml'>" +
												    "<head>" +
											    	"<meta content='text/html; charset=utf-8' http-equiv='Content-Type'>" +
												    "<link rel='stylesheet' href='wikipedia.css' type='text/css'>" +
											    	"</head>" +
										    		"<center><h2>Pocket Wikipedia</h2></center>" +
										    		"<br>" +
										    		"<center><form action=command_find><input type=text name=search_keyword value='" + sSearch + "'>" +
										    		"<input type=submit name=search_submit value='Go'></form></center>" +
										    		"<center>Enter a keyword without accents.</center>" +
										    		"<hr>" +
										    		"<ol>" + sResult + "</ol>";
			
				
				// The results overwrite the form page, and the form is repeated at the top with
				// the keyword filled in.
				string						ADestinationFile	= AWikipediaDirectory + "search.html";
				if (File.Exists(ADestinationFile))
				{
					File.Delete(ADestinationFile);
				}
				
				StreamWriter				AWriterDestinationFile = File.CreateText(ADestinationFile);
				AWriterDestinationFile.Write(sResult);
				AWriterDestinationFile.Close();
				
				Web.Navigate(new System.Uri(ADestinationFile));
				
			}
			catch
			{
				MessageBox.Show("Error searching");
			}
		}


		/// <summary>
		/// Deletes files in the HTML folder, keeping the stylesheet always. When bfull is false it
		/// also keeps search.html and about.html. Errors are ignored.
		/// </summary>
		private void wikipedia_cleanup(bool bfull)
		{
			try
			{
				string						sFileName;
				
				foreach(string sFile in Directory.GetFiles(AWikipediaDirectory, "*.*"))
				{
					sFileName				= Path.GetFileName(sFile).ToLower();
					
					if (sFileName == "wikipedia.css")
					{
						continue;
					}
					if (!bfull && sFileName == "search.html")
					{
						continue;
					}
					if (!bfull && sFileName == "about.html")
					{
						continue;
					}

					File.Delete(sFile);
				}
			}
			catch
			{
			}
		}

		
		/// <summary>
		/// Routes every browser navigation by the last path segment, lowercased. command_search
		/// opens the search form; command_find runs a search. A .htm page not already loaded is
		/// extracted by wikipedia_navigate, and the browser's own navigation is cancelled.
		/// </summary>
		void Web_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
		{
			
			if (e.Url == null)
			{
				MessageBox.Show("Sorry but it seams that Pocket Wikipedia is not working on your device. Minim required is Windows Mobile 5");
				return;
			}
			string	sNav	= e.Url.ToString().ToLower();
			
			// Only the file name is kept, so a link with any folder prefix maps to the same
			// database page.
			sNav	= Path.GetFileName(sNav);
			
			if (sNav == "command_search")
			{
				e.Cancel	= true;
				wikipedia_searchinit();
				return;
			}
			
			// The form submits a GET, so the query string stays in the file name, as in
			// "command_find?search_keyword=cat&search_submit=go".
			if (sNav.Length > 12 && sNav.Substring(0, 12) == "command_find")
			{
				e.Cancel	= true;
				int		iPoz;
				
				iPoz	= sNav.IndexOf("search_keyword=");
				// 15 is the length of "search_keyword=", so the text left starts at the keyword.
				sNav	= sNav.Substring(iPoz + 15);
				
				iPoz	= sNav.IndexOf("&search_submit");
				// A position under 2 means the submit field is missing, or the keyword is empty or
				// one character, and no search is run.
				if (iPoz < 2)
				{
					return;
				}
				
				sNav	= sNav.Substring(0, iPoz);
				
				// The form sends a space as '+'.
				iPoz	= sNav.IndexOfAny(new char[] { ' ', '+' });
				if (iPoz > 0)
				{
					MessageBox.Show("Please enter your keyword without spaces.");
					return;
				}
				wikipedia_search(sNav);
			}
			
			
			
			// This is the file wikipedia_navigate just extracted and requested, so the browser is
			// allowed to load it.
			if (sNav == ANavigate)
			{
				return;
			}
			
			// Other names, such as the stylesheet, help or search pages, pass through uncancelled
			// and load from the folder.
			if (Path.GetExtension(sNav) != ".htm")
			{
				return;
			}
			
			
			ANavigate	= Path.GetFileName(sNav);
			wikipedia_navigate(sNav);
			
			e.Cancel	= true;
		}
		
		
		void Menu_Home_Click(object sender, System.EventArgs e)
		{
			wikipedia_help();
		}
		
		void Menu_Search_Click(object sender, System.EventArgs e)
		{
			wikipedia_searchinit();
		}

		void Menu_Subjects_Click(object sender, System.EventArgs e)
		{
			// Fixed page numbers in the database are used for the Subjects and Titles entries.
			wikipedia_navigate("2670.htm");		
		}
		
		void Menu_Titles_Click(object sender, System.EventArgs e)
		{
			wikipedia_navigate("2537.htm");
		}
		void Menu_Random_Click(object sender, System.EventArgs e)
		{
			Random									AR	= new Random();
			// The upper bound is exclusive, so page numbers run from 1 to cHTM-1.
			int										iPg	= AR.Next(1, (int)cHTM);
			wikipedia_navigate(iPg + ".htm");
		}

		void Menu_Exit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

	}
	
	
	
}

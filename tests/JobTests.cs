/*
 * Drives the reader from the tests by starting Program.Main on a fresh STA thread and waiting for
 * its new main form. Every menu click and browser request is then run on that thread, and the
 * tests check the files left in the HTML folder next to the assembly. The static fields keep one
 * running program across tests, so most tests reuse it or start it on first use.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Wikipedia.Tests
{
	/// <summary>
	/// One test a job of the Wikipedia reader, on the shipped Wikipedia.wi, then the rules those
	/// jobs rest on. The program runs as Program.Main starts it, on a thread of its own; the
	/// menus and the browser's requests are driven on that thread, as ../shared/JOBS.md says.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// Kept after exit so the next start can tell the new form from this one.
		/// </summary>
		static Form_Main		AForm;
		/// <summary>
		/// A live thread means the program is still up and gets reused.
		/// </summary>
		static Thread			AThread;
		static string			AHtml	= Path.Combine(Path.GetDirectoryName(typeof(Form_Main).Assembly.Location), "HTML");

		static Form_Main Program_Start()
		{
			if (AThread != null && AThread.IsAlive)
			{
				return AForm;
			}
			Form_Main				ABefore	= AForm;
			// Runs the assembly's entry point, so the program starts as Program.Main would, with
			// its message loop on this thread.
			AThread					= new Thread(() => typeof(Form_Main).Assembly.EntryPoint.Invoke(null, null));
			// The WebBrowser control needs a single-threaded apartment, and it must be set before
			// Start.
			AThread.SetApartmentState(ApartmentState.STA);
			AThread.Start();
			// Polls every 20 ms for a Form_Main other than the previous run's that has a window
			// handle, since BeginInvoke needs one.
			while ((AForm = Application.OpenForms.OfType<Form_Main>().FirstOrDefault(f => f != ABefore)) == null || !AForm.IsHandleCreated)
			{
				Thread.Sleep(20);
			}
			// Returns once the message loop runs, that is after the form's Load.
			UI(() => { });
			return AForm;
		}

		// Runs on the program's thread; fails, rather than hangs, when a MessageBox holds it.
		static void UI(MethodInvoker AAction)
		{
			// BeginInvoke queues the action without blocking, so the timed wait can fail instead
			// of hanging.
			IAsyncResult			AResult	= AForm.BeginInvoke(AAction);
			Assert.True(AResult.AsyncWaitHandle.WaitOne(10000), "the program's thread is held, by a MessageBox or a loop");
			// EndInvoke rethrows any exception the action threw, so failures inside the program
			// surface here.
			AForm.EndInvoke(AResult);
		}

		// Menu > Exit; true when Program.Main returns. The stream is closed as the ended process would.
		static bool Program_Exit()
		{
			Click("Menu_Exit");
			bool					bEnded	= AThread.Join(10000);
			// Closed whether or not the join succeeded.
			AForm.AWikipediaFileStream.Close();
			return bEnded;
		}

		static void Click(string sMenu)
		{
			Form_Main				AMain	= Program_Start();
			// Menu items are non-public fields of Form_Main, found by their field name.
			MenuItem				AItem	= (MenuItem)typeof(Form_Main).GetField(sMenu, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AMain);
			UI(AItem.PerformClick);
		}

		// What the browser does for a link or a form in an HTML page; returns e.Cancel.
		static bool Navigate(string sRequest)
		{
			Form_Main				AMain	= Program_Start();
			object					AWeb	= typeof(Form_Main).GetField("Web", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AMain);
			// The request becomes a file URI under the HTML folder, as a relative link in a page
			// there would resolve.
			WebBrowserNavigatingEventArgs	e	= new WebBrowserNavigatingEventArgs(new Uri("file://" + AHtml + "/" + sRequest), "");
			// Calling the protected OnNavigating raises Navigating, so Form_Main's handler sees
			// the request as if the browser sent it.
			MethodInfo				AOn		= typeof(WebBrowser).GetMethod("OnNavigating", BindingFlags.NonPublic | BindingFlags.Instance);
			UI(() => AOn.Invoke(AWeb, new object[] { e }));
			return e.Cancel;
		}

		static string Read(string sFile)
		{
			return File.ReadAllText(Path.Combine(AHtml, sFile));
		}

		static bool Has(string sFile)
		{
			return File.Exists(Path.Combine(AHtml, sFile));
		}

		[Fact]
		public void Start_ReadsCounts_WritesStylesheetAndHelp_RemovesSearchAndPagesFromBefore()
		{
			Program_Start();
			// Files planted before exit must be removed by the restart below.
			File.WriteAllText(Path.Combine(AHtml, "search.html"), "earlier results");
			File.WriteAllText(Path.Combine(AHtml, "5.htm"), "earlier page");
			Program_Exit();

			Assert.Equal(2671u, Program_Start().cHTM);
			Assert.Contains("href='wikipedia.css'", Read("help.html"));
			Assert.Contains("a:hover", Read("wikipedia.css"));
			Assert.False(Has("search.html"));
			Assert.False(Has("5.htm"));
		}

		[Fact]
		public void Help_WritesHelpAgain()
		{
			Program_Start();
			File.Delete(Path.Combine(AHtml, "help.html"));
			Click("Menu_Home");
			Assert.Contains("href='wikipedia.css'", Read("help.html"));
		}

		[Fact]
		public void Random_UnpacksOnePageFromOneToPageCount()
		{
			Click("Menu_Random");
			string[]				APages	= Directory.GetFiles(AHtml, "*.htm");
			// A single .htm file shows that any page unpacked earlier was removed.
			Assert.Single(APages);
			int						iPage	= int.Parse(Path.GetFileNameWithoutExtension(APages[0]));
			Assert.InRange(iPage, 1, 2670);
			Assert.Contains("</h1>", File.ReadAllText(APages[0]));
		}

		[Fact]
		public void Exit_EndsTheProgram()
		{
			Program_Start();
			Assert.True(Program_Exit());
		}

		[Fact]
		public void Subjects_UnpacksPage2670()
		{
			Click("Menu_Subjects");
			Assert.Contains("<h1>Subjects</h1>", Read("2670.htm"));
			Assert.Contains("<a href=\"4.htm\">Volcano</a>", Read("2670.htm"));
		}

		// Page 2537 is the one stored with its unpacked size in its header.
		[Fact]
		public void Titles_UnpacksPage2537()
		{
			Click("Menu_Titles");
			Assert.Contains("<h1>Titles</h1><ul><li><a href=\"1.htm\">Apple</a></li>", Read("2537.htm"));
		}

		[Fact]
		public void SearchPage_WritesTheFormOnceAndKeepsResults()
		{
			Program_Start();
			File.Delete(Path.Combine(AHtml, "search.html"));
			Assert.True(Navigate("command_search"));
			Assert.Contains("<form action=command_find>", Read("search.html"));

			Navigate("command_find?search_keyword=cherry&search_submit=Go");
			// The menu must show the last results, not a blank form.
			Click("Menu_Search");
			Assert.Contains("<a href='3.htm'>Cherry</a>", Read("search.html"));
		}

		[Fact]
		public void Search_ListsEachPageOfTheLowercasedKeyword()
		{
			Navigate("command_search");
			Assert.True(Navigate("command_find?search_keyword=Fruit&search_submit=Go"));
			Assert.Contains("<ol><li><a href='1.htm'>Apple</a></li><li><a href='2.htm'>Banana</a></li><li><a href='3.htm'>Cherry</a></li></ol>", Read("search.html"));

			Navigate("command_find?search_keyword=zebra&search_submit=Go");
			Assert.Contains("<ol>No results for zebra</ol>", Read("search.html"));
		}

		[Fact]
		public void Search_IgnoresAKeywordUnderTwoCharacters()
		{
			Navigate("command_search");
			Navigate("command_find?search_keyword=volcano&search_submit=Go");
			// The short keyword is still handled, and the earlier volcano results stay.
			Assert.True(Navigate("command_find?search_keyword=v&search_submit=Go"));
			Assert.Contains("<a href='4.htm'>Volcano</a>", Read("search.html"));
		}

		[Fact]
		public void OpenArticle_UnpacksPageAndImages_RemovesTheArticleBefore()
		{
			// The search page is written first so the final check can show that opening articles
			// keeps it.
			Navigate("command_search");
			Click("Menu_Subjects");
			Assert.True(Navigate("1.htm"));
			Assert.Contains("<h1>Apple</h1>", Read("1.htm"));
			// A JPEG begins with FF D8, so the first image was unpacked intact.
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Path.Combine(AHtml, "0.jpg")).Take(2));
			Assert.NotEqual(File.ReadAllBytes(Path.Combine(AHtml, "0.jpg")), File.ReadAllBytes(Path.Combine(AHtml, "1.jpg")));
			Assert.False(Has("2670.htm"));

			Assert.True(Navigate("2.htm"));
			Assert.Contains("<h1>Banana</h1>", Read("2.htm"));
			// Opening another article removes the previous one and its images.
			Assert.False(Has("1.htm") || Has("0.jpg") || Has("1.jpg"));
			Assert.True(Has("search.html") && Has("wikipedia.css"));
		}

		[Fact]
		public void OpenArticle_LeavesLinksToOtherThanPagesToTheBrowser()
		{
			Click("Menu_Subjects");
			string[]				ABefore	= Directory.GetFiles(AHtml);
			// False leaves these files to the browser, and the unchanged listing shows nothing was
			// written or removed.
			Assert.False(Navigate("help.html"));
			Assert.False(Navigate("wikipedia.css"));
			Assert.Equal(ABefore, Directory.GetFiles(AHtml));
		}
	}
}

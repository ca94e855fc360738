/*
 * Tests check the script that ImgScratcher renders. They cover the ID-prefixed JavaScript
 * variables it emits, a view state round trip, distinct names for repeated instances, escaping
 * inside string literals, and a real scratch in headless Chromium. Each test configures a control
 * with Scratcher, turns it into markup with Render, and asserts on the text.
 */
namespace jalvarix.Tests
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Xunit;

	public class ImgScratcherTests
	{
		// Stands for the page's view state round trip: tracking starts before the page sets values,
		// and a postback loads what was saved into a fresh control.
		private class PostedBack : ImgScratcher
		{
			public PostedBack() { TrackViewState(); }
			public object Save() { return SaveViewState(); }
			public void Load(object state) { LoadViewState(state); }
		}

		/// <summary>
		/// Sets the fixed values the assertions expect and returns the same instance, so a
		/// PostedBack keeps its tracking. For example, Top 40 and Left 20 surface as y_finalpos=40
		/// and x_finalpos=20.
		/// </summary>
		private static ImgScratcher Scratcher(ImgScratcher control)
		{
			control.ID = "Scr";
			control.CoverImage = "cover.svg";
			control.HiddenImage = "hidden.svg";
			control.URLHiddenImage = "http://localhost/prize";
			control.Top = 40;
			control.Left = 20;
			control.Width = 240;
			control.Height = 120;
			control.Slices = 4;
			return control;
		}

		private static string Render(Control control)
		{
			StringWriter sw = new StringWriter();
			control.RenderControl(new HtmlTextWriter(sw));
			return sw.ToString();
		}

		[Fact]
		public void RendersEveryPropertyIntoTheScriptUnderIdPrefixedNames()
		{
			PostedBack firstLoad = new PostedBack();
			string html = Render(Scratcher(firstLoad));

			Assert.Contains("var Scr_imgwidth=240;", html);
			Assert.Contains("var Scr_imgheight=120;", html);
			Assert.Contains("var Scr_coverimage='cover.svg';", html);
			Assert.Contains("var Scr_hiddenimage='hidden.svg';", html);
			Assert.Contains("Scr_urlhiddenimage='http://localhost/prize';", html);
			Assert.Contains("var Scr_x_finalpos=20;", html);
			Assert.Contains("var Scr_y_finalpos=40;", html);
			Assert.Contains("var Scr_x_slices=4;", html);
			// A single Slices value of 4 is emitted for both axes.
			Assert.Contains("var Scr_y_slices=4;", html);
			Assert.EndsWith("Scr_checkbrowser();" + Environment.NewLine + "</script>" + Environment.NewLine, html);

			// Values set only on the first load come back on a postback.
			ObjectStateFormatter formatter = new ObjectStateFormatter();
			PostedBack postback = new PostedBack();
			postback.ID = "Scr";
			// The state passes through ObjectStateFormatter, so it must survive real
			// serialization. The postback control gets only its ID, so any matching output must
			// come from the loaded state.
			postback.Load(formatter.Deserialize(formatter.Serialize(firstLoad.Save())));
			Assert.Equal(html, Render(postback));

			// Instances repeated in a templated container get script names of their own.
			Repeater repeater = new Repeater();
			repeater.ID = "Rep";
			for (int i = 0; i < 2; i++)
			{
				RepeaterItem item = new RepeaterItem(i, ListItemType.Item);
				repeater.Controls.Add(item);
				// Both instances share the ID "Scr", so the two distinct prefixes counted below
				// must come from each RepeaterItem acting as a naming container.
				item.Controls.Add(Scratcher(new ImgScratcher()));
			}
			Assert.Equal(2, Regex.Matches(Render(repeater), "var (\\w+)_imgwidth=").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().Count());
		}

		[Fact]
		public void EscapesImagePathsForTheScriptsStringLiterals()
		{
			ImgScratcher control = Scratcher(new ImgScratcher());
			// Quotes and a backslash get backslash escapes. Angle brackets and the ampersand
			// become \x escapes, so the path can't end the script block. The tab and U+2028, which
			// ends a line in JavaScript source, are escaped too.
			control.CoverImage = "a'b\"c\\d";
			control.HiddenImage = "</script>&";
			control.URLHiddenImage = "x\ty\u2028";
			string html = Render(control);

			Assert.Contains("var Scr_coverimage='a\\'b\\\"c\\\\d';", html);
			Assert.Contains("var Scr_hiddenimage='\\x3c/script\\x3e\\x26';", html);
			Assert.Contains("Scr_urlhiddenimage='x\\x09y\\u2028';", html);

			// A null path renders as an empty literal.
			control.CoverImage = null;
			Assert.Contains("var Scr_coverimage='';", Render(control));
		}

		[Fact]
		public void ScratchingASliceInChromiumShowsTheHiddenImageThere()
		{
			// A random temp directory holds both the page and the browser profile.
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			string page = Path.Combine(dir, "page.html");
			ImgScratcher control = Scratcher(new ImgScratcher());
			// The quotes and ampersand check that the URL reaches the link's href intact; the
			// dumped DOM shows them re-encoded as &quot; and &amp;.
			control.URLHiddenImage = "http://localhost/prize?a=\"1\"&b=2";
			File.WriteAllText(page, "<html><body><script>"
				+ File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ie-dom.js"))
				+ "</script>" + Render(control)
				+ "<script>document.getElementById('Scr_span5').firstChild.dispatchEvent(new MouseEvent('mouseover'));</script>"
				+ "</body></html>");

			// --dump-dom makes Chromium print the serialized DOM after load to standard output.
			ProcessStartInfo start = new ProcessStartInfo("chromium", "--headless --no-sandbox --disable-gpu"
				+ " --no-first-run --disable-background-networking --disable-component-update --disable-sync"
				+ " --user-data-dir=" + Path.Combine(dir, "profile") + " --dump-dom file://" + page);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			string dom;
			using (Process chromium = Process.Start(start))
			{
				// Standard output is read to the end before waiting, so a full pipe can't stall
				// the browser.
				dom = chromium.StandardOutput.ReadToEnd();
				chromium.WaitForExit();
			}

			MatchCollection slices = Regex.Matches(dom, "<div id=\"Scr_span(\\d+)\" style=\"([^\"]*)\"[^>]*>(.*?)</div>");
			// Four slices on each axis give 16 divs, all placed at Left 20 and Top 40 and told
			// apart only by their clip.
			Assert.Equal(16, slices.Count);
			Assert.All(slices.Cast<Match>(), slice => Assert.Contains("left: 20px; top: 40px;", slice.Groups[2].Value));
			Assert.Equal(16, slices.Cast<Match>().Select(slice => Regex.Match(slice.Groups[2].Value, "clip: [^;]*").Value).Distinct().Count());
			// Each cell is 240/4 = 60 wide and 120/4 = 30 high. Slice 5 = 1*4+1 sits in row 1,
			// column 1, so it clips from 30 to 60 vertically and from 60 to 120 horizontally.
			Assert.Contains("clip: rect(30px, 120px, 60px, 60px)", slices[5].Groups[2].Value);
			// Only the slice given the mouseover shows the hidden image and link; its neighbour,
			// slice 4, still shows the cover.
			Assert.Equal("<a href=\"http://localhost/prize?a=&quot;1&quot;&amp;b=2\" target=\"_blank\"><img src=\"hidden.svg\" border=\"0\"></a>", slices[5].Groups[3].Value);
			Assert.Contains("<img src=\"cover.svg\" border=\"0\">", slices[4].Groups[3].Value);
		}
	}
}

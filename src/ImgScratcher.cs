/*
 * Renders a server control whose output is a client script that lays a cover image over a hidden
 * image and reveals the hidden image tile by tile as the pointer passes over it. Layout and image
 * settings live in view state and fall back to private field defaults. Render reads them once and
 * writes them as script globals prefixed with the client ID. On browsers exposing document.all,
 * the script writes Slices×Slices empty divs, then positions and clips each one to a tile and
 * fills it with a cover-image link; on document.layers browsers it writes a single layer instead.
 * The designer class previews the cover image at design time.
 */
namespace jalvarix
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Text;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	/// <summary>
	/// imgscratcher Control
	/// </summary>
	[DefaultProperty("Text"),
	ToolboxData("<{0}:imgscratcher runat=server></{0}:ImgScratcher>"),
	Designer(typeof(SampleDesigner))]
	
	public class ImgScratcher : System.Web.UI.WebControls.WebControl
	{
		
		/// <summary>
		/// Fallback values returned by the matching properties while their view state entries are
		/// unset; nothing in this class assigns them after construction.
		/// </summary>
		private Unit top = 30;
		private Unit left = 10;
		private Unit width = 200;
		private Unit height = 400;
		private int slices = 8;

		/// <summary>
		/// These style overrides are hidden from the property grid, and their setters discard the
		/// value, so assigning them leaves the base style unchanged.
		/// </summary>
		[Browsable(false)]
		public override Color BackColor
		{
			get{ return base.BackColor;	}
			set{ }
		}

		[Browsable(false)]
		public override Color BorderColor
		{
			get{ return base.BorderColor; }
			set{ }
		}

		[Browsable(false)]
		public override BorderStyle BorderStyle
		{
			get{ return base.BorderStyle; }
			set{ }
		}

		[Browsable(false)]
		public override Unit BorderWidth
		{
			get{ return base.BorderWidth; }
			set{ }
		}

		/// <summary>
		/// This and the following getter-only overrides return the base value and exist to hide the
		/// member from the property grid.
		/// </summary>
		[Browsable(false)]
		public override FontInfo Font
		{
			get{ return base.Font; }
		}

		[Browsable(false)]
		public override Color ForeColor
		{
			get{ return base.ForeColor;	}
		}

		/// <summary>
		/// Width and Height are kept in the control's own view state entries instead of the base
		/// style, so they are never rendered as CSS. They feed only the slice arithmetic in the script.
		/// </summary>
		[Browsable(true)]
		public override Unit Width
		{
				get{ object o = ViewState["Width"]; return (o == null) ? this.width : (Unit)o; }
				set{ ViewState["Width"] = value; }
		}

		[Browsable(true)]
		public override Unit Height
		{
			get{ object o = ViewState["Height"]; return (o == null) ? this.height : (Unit)o; }
			set{ ViewState["Height"] = value; }
		}

		[Browsable(false)]
		public override string CssClass
			{
				get{ return base.CssClass; }
			}

		[Browsable(false)]
		public override string ToolTip
			{
				get{ return base.ToolTip; }
			}

		[Browsable(false)]
		public override bool Enabled
			{
				get{ return base.Enabled; }
			}

		[Browsable(false)]
		public override string AccessKey
			{
				get{ return base.AccessKey; }
			}

		[Browsable(false)]
		public override short TabIndex
			{
				get{ return base.TabIndex; }
			}	
		

		// The Cover Image
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Description("The Cover Image SRC")
		]
		public string CoverImage 
		{
			// Null until set; Render turns null into an empty script string, and the designer
			// treats null the same as empty.
			get{ return (string)ViewState["CoverImage"];	}
			set{ ViewState["CoverImage"] = value; }
		}

		// The Hidden Image
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Description("The Hidden Image SRC")
		]
		public string HiddenImage 
		{
			get{ return (string)ViewState["HiddenImage"];	}
			set{ ViewState["HiddenImage"] = value; }
		}

		// The URL of the Hidden Image
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Description("The URL of Hidden Image")
		]
		public string URLHiddenImage 
		{
			get{ return (string)ViewState["URLHiddenImage"];	}
			set{ ViewState["URLHiddenImage"] = value; }
		}

		// The top of the ImgScratcher Layer
		[
		Category("Layout"),
		DefaultValue(10),
		Description("Top")
		]
		public Unit Top 
		{
			// Top and Left become the absolute page position of every tile in the script; only
			// their numeric value is used.
			get{ object o = ViewState["Top"]; return (o == null) ? top : (Unit)o;	}
			set{ ViewState["Top"] = value; }
		}

		[
		Category("Layout"),
		DefaultValue(10),
		Description("Left")
		]
		public Unit Left 
		{
			get{ object o = ViewState["Left"]; return (o == null) ? left : (Unit)o;	}
			set{ ViewState["Left"] = value; }
		}

		[
		Category("Layout"),
		DefaultValue(8),
		Description("Number of Slices")
		]
		public int Slices 
		{
			// Used as both the column count and the row count, so the tile count is its square: 8
			// gives 64 tiles.
			get{ object o = ViewState["Slices"]; return (o == null) ? slices : (int)o;	}
			set{ ViewState["Slices"] = value; }
		}



		/// <summary>
		/// Render this control to the output parameter specified.
		/// </summary>
		/// <param name="output"> The HTML writer to write out to </param>
		protected override void Render(HtmlTextWriter output)
		{

			output.WriteLine("");
			output.WriteLine("<!--//////////////////////////////////////////////////////////////////");
			output.WriteLine("// CREDITS:                                                         //");
			output.WriteLine("// ASP.NET Server Control by Jon Sample (www.controls.example)      //");
			output.WriteLine("// Copyright (c) 2004 Jon Sample. All rights reserved.              //");
			output.WriteLine("// Permission given to use the ASP.NET Custom Server Control as is. //");
			output.WriteLine("// Additional ASP.NET Controls can be found at http://www.controls.example.//");
			output.WriteLine("// info@controls.example                                            //");
			output.WriteLine("// 21.06.2004                                                       //");
			output.WriteLine("//////////////////////////////////////////////////////////////////////");
			output.WriteLine("// IMPORTANT:                                                       //");
			output.WriteLine("// If you add this Control to a Control-library or Control-archive  //");
			output.WriteLine("// you have to add a link to http://www.controls.example on the webpage //");
			output.WriteLine("// where the ASP.NET Custom Server Control will be running.         //");
			output.WriteLine("///////////////////////////////////////////////////////////////////-->");
			output.WriteLine("");
			output.WriteLine("<script>");
			// Every script name is prefixed with the control's client ID, which stays unique when
			// the control is repeated in a templated container, so that several instances on one
			// page do not overwrite each other's globals. It is written as it stands, so it must be
			// a valid JavaScript identifier.
			string ID = ClientID;
			// Only Unit.Value is written, so the unit type is dropped; a width of 50% would reach
			// the script as 50 and be treated as pixels.
			output.WriteLine("var " + ID + "_imgwidth="+Convert.ToString(Width.Value)+";");
			output.WriteLine("var " + ID + "_imgheight="+Convert.ToString(Height.Value) +";");
			output.WriteLine("var " + ID + "_coverimage='"+ JsStringEncode(CoverImage) +"';");
			output.WriteLine("var " + ID + "_hiddenimage='"+ JsStringEncode(HiddenImage) +"';");
			// Assigning src to these Image objects makes the browser start loading both images as
			// soon as the script runs, before any tile is hovered.
			output.WriteLine(ID + "_img1=new Image();");
			output.WriteLine(ID + "_img1.src="+ ID +"_coverimage;");
			output.WriteLine(ID + "_img2=new Image();");
			output.WriteLine(ID + "_img2.src="+ ID +"_hiddenimage;");
			output.WriteLine(ID + "_urlhiddenimage='"+ JsStringEncode(URLHiddenImage) +"';");
			output.WriteLine("var " + ID + "_x_finalpos="+Convert.ToString(Left.Value) +";");
			output.WriteLine("var " + ID + "_y_finalpos="+Convert.ToString(Top.Value) +";");
			output.WriteLine("var " + ID + "_x_slices="+Convert.ToString(Slices) +";");
			output.WriteLine("var " + ID + "_y_slices="+Convert.ToString(Slices) +";");
			output.WriteLine("");
			// With the defaults of 200 by 400 and 8 slices this gives 64 tiles of 25 by 50 pixels.
			// Math.floor drops any remainder, so a width of 201 still gives 25-pixel tiles.
			output.WriteLine("var " + ID + "_xy_slices="+ ID +"_x_slices*"+ ID +"_y_slices;");
			output.WriteLine("var " + ID + "_width_slice=Math.floor("+ ID +"_imgwidth/"+ ID +"_x_slices);");
			output.WriteLine("var " + ID + "_height_slice=Math.floor("+ ID +"_imgheight/"+ ID +"_y_slices);");
			// Clip cursor for _initiate, starting at the top-left tile; _initiate moves it along
			// each row and then down to the next row.
			output.WriteLine("var " + ID + "_cliptop=0;");
			output.WriteLine("var " + ID + "_clipbottom="+ ID +"_height_slice;");
			output.WriteLine("var " + ID + "_clipleft=0;");
			output.WriteLine("var " + ID + "_clipright="+ ID +"_width_slice;");
			output.WriteLine("var " + ID + "_spancounter=0;");
			// Escapes text for a double-quoted HTML attribute before it is joined into innerHTML.
			// The ampersand is replaced first so the entities produced later are not escaped
			// again.
			output.WriteLine("function " + ID + "_attr(s) {");
			output.WriteLine("	return String(s).replace(/&/g,'&amp;').replace(/\"/g,'&quot;').replace(/'/g,'&#39;').replace(/</g,'&lt;').replace(/>/g,'&gt;');");
			output.WriteLine("};");
			// Only document.all browsers get the tiled layout; on other browsers _initiate is
			// never called.
			output.WriteLine("function " + ID + "_checkbrowser() {");
			output.WriteLine("	if (document.all) {");
			output.WriteLine("        " + ID + "_initiate();    };");
			output.WriteLine("};");
			output.WriteLine("function " + ID + "_initiate() {");
			// The div-writing block further down runs first at load and leaves the counter at the
			// tile count. Without this reset, the lookups would name divs that do not exist.
			output.WriteLine("        " + ID + "_spancounter=0;");
			output.WriteLine(" 	    for (i=0;i<=" + ID + "_y_slices-1;i++) {");
			output.WriteLine("			for (ii=0;ii<=" + ID + "_x_slices-1;ii++) {");
			// Every tile div is placed at the same position and holds a full copy of the image.
			// Its clip rectangle, given in CSS order top right bottom left, exposes only its own
			// tile. For tile 9 with 25 by 50 tiles the clip is rect(50 50 100 25).
			output.WriteLine("				var thisspan=eval('document.all." + ID + "_span'+" + ID + "_spancounter+'.style');");
			output.WriteLine("				thisspan.posLeft=" + ID + "_x_finalpos;");
			output.WriteLine("				thisspan.posTop=" + ID + "_y_finalpos;");
			output.WriteLine("                thisspan.clip ='rect('+" + ID + "_cliptop+' '+" + ID + "_clipright+' '+" + ID + "_clipbottom+' '+" + ID + "_clipleft+')';");
			output.WriteLine("				" + ID + "_clipleft+="+ ID +"_width_slice;");
			output.WriteLine("		        " + ID + "_clipright+="+ ID +"_width_slice;");
			output.WriteLine("		        " + ID + "_spancounter++;");
			output.WriteLine("			};");
			output.WriteLine("        	" + ID + "_clipleft=0;");
			output.WriteLine("	        " + ID + "_clipright="+ ID +"_width_slice;");
			output.WriteLine("	        " + ID + "_cliptop+="+ ID +"_height_slice;");
			output.WriteLine("	        " + ID + "_clipbottom+="+ ID +"_height_slice;");
			output.WriteLine("		};	");
			// Each div gets the whole cover image inside a link whose mouseover passes that div's
			// tile index to _scratchimg.
			output.WriteLine("		for (i=0;i<=" + ID + "_xy_slices-1;i++) {");
			output.WriteLine("			var thisspan=eval('" + ID + "_span'+i);");
			output.WriteLine("			thisspan.innerHTML='<a href=\"#\" onMouseOver=\"" + ID + "_scratchimg('+i+')\"><img src=\"'+" + ID + "_attr(" + ID + "_coverimage)+'\" border=\"0\"></a>';");
			output.WriteLine("		};");
			output.WriteLine("};");
			// Replaces one tile's content with the hidden image, linked to the hidden image URL in
			// a new window. The div keeps its clip, so only the matching tile of the hidden image
			// appears, and nothing puts the cover back.
			output.WriteLine("function " + ID + "_scratchimg(" + ID + "_thispartofimage) {");
			output.WriteLine("		var thisspan=eval('" + ID + "_span'+" + ID + "_thispartofimage);");
			output.WriteLine("		thisspan.innerHTML='<a href=\"'+" + ID + "_attr(" + ID + "_urlhiddenimage)+'\" target=\"_blank\"><img src=\"'+" + ID + "_attr(" + ID + "_hiddenimage)+'\" border=\"0\"></a>'	;	");
			output.WriteLine("};");
			// Layer-browser variant: rewrites the whole layer, named by the client ID plus an
			// underscore, with the hidden image in one step and no tiles.
			output.WriteLine("function " + ID + "_scratchnn() {");
			output.WriteLine("	document." + ID  + "_.document.write('<a href=\"'+" + ID + "_attr(" + ID + "_urlhiddenimage)+'\" target=\"_blank\"><img src=\"'+" + ID + "_attr(" + ID + "_hiddenimage)+'\" border=\"0\"></a>');	");
			output.WriteLine("	document." + ID + "_.document.close();");
			output.WriteLine("};");
			// Runs while the page is parsed, so the divs exist before _checkbrowser calls
			// _initiate at the end of the script. They start at left -5000px, off-screen, until
			// _initiate positions them.
			output.WriteLine("if (document.all) {");
			output.WriteLine("	for (i=0;i<=" + ID + "_y_slices-1;i++) {");
			output.WriteLine("		for (ii=0;ii<=" + ID + "_x_slices-1;ii++) {");
			output.WriteLine("    		document.write('<div id=\"" + ID + "_span'+" + ID + "_spancounter+'\" style=\"position:absolute;left:-5000px;\" border=\"0\">');");
			output.WriteLine("    		document.write('</div>');");
			output.WriteLine("			" + ID + "_spancounter++;");
			output.WriteLine("		};");
			output.WriteLine("	};");
			output.WriteLine("};");
			// The single layer is written off-screen and then moved to the final position once
			// document.close has finished it.
			output.WriteLine("if (document.layers) {");
			output.WriteLine("	document.write('<div id=\"" + ID + "_\" style=\"position:absolute;left:-5000px;\">');");
			output.WriteLine("	document.write('<a href=\"#\" onMouseOver=\"" + ID + "_scratchnn()\"><img src=\"'+" + ID + "_attr(" + ID + "_coverimage)+'\" border=\"0\"></a></div>');");
			output.WriteLine("	document.close();");
			output.WriteLine("	document." + ID + "_.left=" + ID + "_x_finalpos;");
			output.WriteLine("	document." + ID + "_.top=" + ID + "_y_finalpos;");
			output.WriteLine("};");
			// Must stay last, because it needs the functions and divs written above it.
			output.WriteLine(ID + "_checkbrowser();");
			output.WriteLine("</script>");
		}

		/// <summary>
		/// Escapes a value for a single-quoted JavaScript literal inside a script block. Quotes and
		/// backslash get a backslash, and &lt; &gt; &amp; become hex escapes so text such as
		/// &lt;/script&gt; cannot end the block. The two Unicode line separators and each character
		/// below space become escapes that a literal can hold. Null becomes empty, and
		/// it's&lt;b&gt; becomes it\'s\x3cb\x3e.
		/// </summary>
		private static string JsStringEncode(string value)
		{
			if (value == null)
				return "";
			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '\'': sb.Append("\\'"); break;
					case '"': sb.Append("\\\""); break;
					case '<': sb.Append("\\x3c"); break;
					case '>': sb.Append("\\x3e"); break;
					case '&': sb.Append("\\x26"); break;
					case '\u2028': sb.Append("\\u2028"); break;
					case '\u2029': sb.Append("\\u2029"); break;
					default:
						// Covers tab, newline and the other C0 control characters; a newline
						// becomes \x0a.
						if (c < ' ')
							sb.Append("\\x").Append(((int)c).ToString("x2"));
						else
							sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}

	}
	
	/// <summary>
	/// A simple designer that provides preview rendering.
	/// </summary>
	public class SampleDesigner : System.Web.UI.Design.ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			// Previews only the cover image, as one untiled block at the configured position and
			// size. With no cover image set, the standard empty placeholder is returned instead.
			ImgScratcher control = (ImgScratcher)Component;
			if (control.CoverImage != "" && control.CoverImage != null) {

				System.IO.StringWriter sw = new System.IO.StringWriter();
				System.Web.UI.HtmlTextWriter tw = new System.Web.UI.HtmlTextWriter(sw);

				tw.WriteLine("<div style=\"position:absolute;left:" + Convert.ToString(control.Left.Value) + "px;top:" + Convert.ToString(control.Top.Value) + "px;width:" + Convert.ToString(control.Width.Value) + "px;height:" + Convert.ToString(control.Height.Value) + "px;\">");
				tw.WriteLine("<img src=\"" + HttpUtility.HtmlAttributeEncode(control.CoverImage) +"\" border=\"0\"></div>");

				return sw.ToString();
			} else
				return GetEmptyDesignTimeHtml ();
		}
	}

}

using System;
using System.Windows.Forms;

using UpdateManagerCtrl;
using FormsLibraryAddons;
using SharedLibrary.Tool;

namespace UpdateManagerView_Forms.View{
	public partial class DialogAbout : Form{
		private readonly UpdateManagerController controller;
		private DependenciesDraw _dependenciesDraw = null;

		/// <summary>
		/// Null when the controller is null, so DoLoad then skips every translation step.
		/// </summary>
		private TextTranslate TextTranslator{get{
			return controller==null ? null : controller.Model.TextTranslate;
		}}

		public DialogAbout(UpdateManagerController controller) : base(){
			this.controller=controller;
			this.InitializeComponent();
			this.Load+=this.DoLoad;
		}
			

		private void DoLoad(object sender,EventArgs eventArgs){
			// The handler removes itself, so this setup runs at most once per dialog instance.
			this.Load-=this.DoLoad;
			// A previous dependency set is disposed before it is replaced.
			if(_dependenciesDraw!=null)
				_dependenciesDraw.Dispose();
			this._dependenciesDraw=new DependenciesDraw(new DependencyDraw[]{
				DependencyDraw.CreateDependencyDraw(this,DependencyDraw.Property.Width,DependencyDraw.Action.Somme,new object[]{DependencyDraw.Property.Width,this.panelProperty,true})});

			{//TextTranslate
				TextTranslate textTranslate=this.TextTranslator;
				if(textTranslate!=null){
					{
						// The current designer text is passed as the default, and the returned
						// text becomes the format string, so a translation must keep "{0}" to show
						// the value; adding "{1}" would make String.Format throw.
						System.Xml.Linq.XElement text_XElement=textTranslate.GetSetText("updateManager DialogAbout.labelApplication",ControlLocation.GetLocation(this.labelApplication),TextTranslations.DefaultLanguage,this.labelApplication.Text,"devel",System.Threading.Thread.CurrentThread.CurrentCulture);
						this.labelApplication.Text=String.Format(textTranslate.GetTranstextText(text_XElement),AssemblyAttributes.Product(System.Reflection.Assembly.GetEntryAssembly()));
					}
					{
						System.Xml.Linq.XElement text_XElement=textTranslate.GetSetText("updateManager DialogAbout.labelCopyright",ControlLocation.GetLocation(this.labelCopyright),TextTranslations.DefaultLanguage,this.labelCopyright.Text,"devel",System.Threading.Thread.CurrentThread.CurrentCulture);
						this.labelCopyright.Text=String.Format(textTranslate.GetTranstextText(text_XElement),AssemblyAttributes.Copyright(System.Reflection.Assembly.GetEntryAssembly()));
					}
					{
						System.Xml.Linq.XElement text_XElement=textTranslate.GetSetText("updateManager DialogAbout.labelWritten",ControlLocation.GetLocation(this.labelWritten),TextTranslations.DefaultLanguage,this.labelWritten.Text,"devel",System.Threading.Thread.CurrentThread.CurrentCulture);
						this.labelWritten.Text=String.Format(textTranslate.GetTranstextText(text_XElement),"Alex Sample, Sam Example");
					}
					{
						System.Xml.Linq.XElement text_XElement=textTranslate.GetSetText("updateManager DialogAbout.labelVersion",ControlLocation.GetLocation(this.labelVersion),TextTranslations.DefaultLanguage,this.labelVersion.Text,"devel",System.Threading.Thread.CurrentThread.CurrentCulture);
						this.labelVersion.Text=String.Format(textTranslate.GetTranstextText(text_XElement),AssemblyAttributes.FileVersion(System.Reflection.Assembly.GetEntryAssembly()));
					}
					{
						// The OK button uses a fixed location string and no format argument.
						System.Xml.Linq.XElement text_XElement=textTranslate.GetSetText("updateManager buttonOk","UpdateManager..buttonOk",TextTranslations.DefaultLanguage,this.buttonOk.Text,"devel",System.Threading.Thread.CurrentThread.CurrentCulture);
						this.buttonOk.Text=textTranslate.GetTranstextText(text_XElement);
					}
				}
			}


			// Tab indices are renumbered from 0, after all texts are set.
			DrawTool.TabIndexReset(this,0);

			//Do special changing after the default language setting
			this.buttonOk.Select();
			// Gives OK the initial focus.
			this.buttonOk.Focus();
		}

		/// <summary>
		/// Only the designer's component container is disposed here.
		/// </summary>
		protected override void Dispose(bool disposing){
			if(disposing && components!=null)
				components.Dispose();
			base.Dispose(disposing);
		}
	}
}

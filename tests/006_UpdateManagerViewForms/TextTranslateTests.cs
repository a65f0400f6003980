/*
 * Loads the translation table shipped with the program and checks that it offers German and
 * translates a known dialog label.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UpdateManagerCtrl;
using UpdateManagerCtrl.Tests;
using Xunit;

namespace UpdateManagerView_Forms.Tests
{
    // TestFolder's Dispose clears DirectoryHelper's shared location, so this runs in its collection.
    [Collection("DirectoryHelper")]
    public class TextTranslateTests : TestFolder
    {
        [Fact]
        public void TheShippedTranslationsHoldGerman()
        {
            string shipped = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../006_UpdateManagerViewForms/Database/TextTranslate.xml"));
            FileLocation fileLocation = NewFileLocation();
            // Registering the shipped file under the translator's namespace and local name makes
            // TextTranslate read that file.
            fileLocation.InsertLocation(TextTranslate.Namespace, TextTranslate.LocalName, FileLocation.Location.Absolute, new Uri(shipped));

            var translate = new TextTranslate(new CultureInfo("en"), fileLocation);

            Assert.Contains("de", translate.CultureInfos().Select(culture => culture.Name));
            // The entry is addressed by its two keys, with the English "Language" given as the
            // source text and German as the wanted culture; the shipped table must yield
            // "Sprache".
            Assert.Equal("Sprache", translate.GetTranstextText(translate.GetSetText("updateManager DialogOptions.labelLang", "UpdateManagerView_Forms.DialogOptions.panelLabel.labelLang", new CultureInfo("en"), "Language", "devel", new CultureInfo("de"))));
        }
    }
}

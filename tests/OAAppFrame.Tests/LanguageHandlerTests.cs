/*
 * Writes a language handler with one changed error text to an XML file, reads it back with the
 * same serializer, and looks texts up by dotted path. The changed text survives, untouched texts
 * keep their defaults, and an unknown key returns its own path prefixed with NoKey:.
 */
using System.Xml.Serialization;
using OAAppFrame.Handlers;

namespace OAAppFrame.Tests;

public class LanguageHandlerTests
{
    [Fact]
    public void DefaultTexts_RoundTripAsLanguageFile_AndAreFoundByPath()
    {
        using var oDir = new TempDir();
        string sFile = oDir.File("DE.xml");
        var oSerializer = new XmlSerializer(typeof(LanguageHandler));
        var oDefault = new LanguageHandler();
        oDefault.AllText.Messages.Errors.T1_LicenseFileNotFound = "@Datei {0} fehlt";
        using (var oOut = File.Create(sFile)) oSerializer.Serialize(oOut, oDefault);

        LanguageHandler oLoaded;
        using (var oIn = File.OpenRead(sFile)) oLoaded = (LanguageHandler)oSerializer.Deserialize(oIn)!;

        Assert.Equal("@Datei {0} fehlt", oLoaded.GetValueByString("Messages.Errors.T1_LicenseFileNotFound"));
        // A leading space in the path is tolerated.
        Assert.Equal(new LanguageHandler().AllText.Labels.T1_HeadlessModeHelpHeader, oLoaded.GetValueByString(" Labels.T1_HeadlessModeHelpHeader"));
        Assert.Equal("NoKey:Messages.Errors.T_Nothing", oLoaded.GetValueByString("Messages.Errors.T_Nothing"));
        // A path ending at a group yields the group itself.
        Assert.Same(oLoaded.AllText.Messages, oLoaded.GetValueByString("Messages"));
    }
}

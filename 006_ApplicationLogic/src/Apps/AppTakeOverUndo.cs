using OAAppFrame.Common;

namespace ApplicationLogic.Apps;

/// <summary>
/// Sicherung einer App als XML vor einer Uebernahme, aus der die App wiederhergestellt werden kann.
/// </summary>
public sealed class AppTakeOverUndo
{
    private readonly Type _AppType;
    private readonly string _SerializedApp;

    private AppTakeOverUndo(Type appType, string serializedApp)
    {
        _AppType = appType;
        _SerializedApp = serializedApp;
    }


    /// <summary>
    /// Sichert die App samt ihrem Typ als XML.
    /// </summary>
    public static AppTakeOverUndo FromApp(BaseApp app)
    {
        ArgumentNullException.ThrowIfNull(app);
        // The runtime type is stored because the XML has to be read back into the concrete
        // subclass, not BaseApp.
        return new AppTakeOverUndo(app.GetType(), XMLFunctions.ObjectToString(app, Application.EXTRA_TYPES));
    }


    /// <summary>
    /// Stellt die App aus dem gesicherten XML wieder her; die Belegungen der Parameter werden geleert,
    /// die App wird entsperrt und fuer das Projekt neu aufgebaut.
    /// </summary>
    public BaseApp ToApp(Project project)
    {
        // Every call deserializes anew, so each call returns an independent app.
        if (XMLFunctions.StringToObject(_SerializedApp, _AppType, Application.EXTRA_TYPES) is not BaseApp app)
        {
            throw new InvalidOperationException("The app as it was before the take over could not be rebuilt.");
        }
        foreach (var signature in app.ParameterSignatures)
        {
            // Parameter assignments are not restored; the app comes back with empty assignments.
            signature.Assignments.Clear();
        }
        app.IsFrozen = false;
        // The rebuild runs after unfreezing, against the project passed in.
        app.RebuildAfterLoad(project);
        return app;
    }
}

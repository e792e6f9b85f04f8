using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ApplicationLogic.DatabaseWrapper.Columns;

namespace TelraDor;

/// <summary>Wire spellings of <see cref="OaxActivity"/>. One mapping rather than several so the
/// spelling a client matches against cannot drift from the spelling in the catalogue.</summary>
public static class OaxActivityNames
{
    /// <summary>The token <c>oax_get_catalogue</c> reports under <c>activity</c> and that
    /// <c>oax_get_status</c> reports under <c>busyDetail</c>.</summary>
    public static string Of(OaxActivity activity) => activity switch
    {
        OaxActivity.LongOperation => "longOperation",
        OaxActivity.AppStoreReloading => "appStoreReloading",
        OaxActivity.ResultsRestoring => "resultsRestoring",
        _ => "none",
    };
}

/// <summary>The type vocabulary <c>oax_get_columns</c> exposes for a column. Owned here, not
/// taken from <see cref="ColumnType"/>'s enum names, because the wire value is a stable
/// contract: renaming a C# enum member must not change what a client receives.</summary>
public static class OaxColumnTypeName
{
    /// <summary>
    /// Matched on the runtime type in this order, so a subclass of a listed column type takes the
    /// first listed base it derives from.
    /// </summary>
    public static string? Of(BaseColumn column) => column switch
    {
        TextColumn => "Text",
        LongColumn => "WholeNumber",
        DecimalColumn => "RealNumber",
        DateColumn => "Date",
        TimeColumn => "Time",
        BoolColumn => "Bool",
        GuidColumn => "Guid",
        // Any other column type has no published token; null rather than an invented one.
        _ => null,
    };
}

/// <summary>
/// The closed list of <c>oax_concept</c> topics. Named in the tool <i>description</i>, so a
/// client can search for the topic it wants without reading the catalogue first — which is the
/// whole point of giving the reference its own tool.
/// </summary>
public static class OaxConceptTopics
{
    /// <summary>
    /// This order is the baseline order; Compare reports missing topics in it.
    /// </summary>
    public static IReadOnlyList<string> All { get; } =
    [
        "overview",
        "ansicht",
        "ki_freigabe",
        "projektstruktur",
        "appstore",
        "parameter",
        "verweise",
        "spaltenauswahl",
        "formeleditor",
        "filterkriterien",
        "ausfuehrung",
        "datenfluss",
        "ergebnisse",
        "ergebnisarten",
        "tabellenansicht",
        "tabellensuche",
        "tabellenlayout",
        "spaltenstatistik",
        "sichtungsmodus",
        "ressourcenpool",
        "ressourcentabelle",
        "dorvitec_dateiformate",
        "dorvitec_buchungsdatei",
        "best_practice",
    ];

    /// <summary>
    /// Null is never known. Ordinal, so "Overview" does not match "overview".
    /// </summary>
    public static bool IsKnown(string? topic) => topic != null && All.Contains(topic, StringComparer.Ordinal);

    /// <summary>
    /// Names every baseline topic the installed build has not delivered, and every delivered
    /// topic this server does not know — both ways. The second list is the one that matters: an
    /// installed topic the server cannot reach is content no amount of documentation will allow a
    /// client to read.
    /// </summary>
    public static void Compare(IEnumerable<string> installedTopics, out IReadOnlyList<string> declaredButMissing,
        out IReadOnlyList<string> installedButUnreachable)
    {
        // A null sequence counts as no installed topics, and duplicates collapse into one.
        var installed = new HashSet<string>(installedTopics ?? [], StringComparer.Ordinal);
        // Keeps the order of All, so the report reads in baseline order.
        declaredButMissing = All.Where(topic => !installed.Contains(topic)).ToList();
        // Sorted ordinally so the same installed set always gives the same list.
        installedButUnreachable = installed.Where(topic => !IsKnown(topic)).OrderBy(topic => topic, StringComparer.Ordinal).ToList();
    }
}

/// <summary>
/// Mapping between the engine's string-valued <see cref="DataClasses"/> and the typed
/// <see cref="OaxDataClass"/> carried on the egress boundary.
/// </summary>
public static class OaxDataClasses
{
    /// <summary>
    /// Whether an app output <i>from this class</i> is treated as possibly holding user content.
    /// The four listed classes are exempt; every other class, including one added to
    /// <see cref="OaxDataClass"/> later, counts as content-carrying.
    /// </summary>
    public static bool CarriesUserContent(OaxDataClass dataClass) => dataClass switch
    {
        OaxDataClass.InstanceInfo => false,
        OaxDataClass.AppStoreMetadata => false,
        OaxDataClass.ConceptDocs => false,
        OaxDataClass.AppDocs => false,
        _ => true,
    };

    /// <summary>
    /// Whether a policy admits app content of <i>some</i> content-carrying class — the gate
    /// <c>oax_get_app_proposal</c> applies before it packages parameter or warning strings, which can
    /// echo an argument the user typed. Must agree with <see cref="CarriesUserContent"/>.
    /// </summary>
    public static bool ServesUserContent(IOaxEgressPolicy policy) => policy is not null
        && Enum.GetValues<OaxDataClass>().Any(dataClass => CarriesUserContent(dataClass) && policy.IsAllowed(dataClass));
}

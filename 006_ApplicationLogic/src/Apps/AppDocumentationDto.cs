using System.Collections.Generic;

/// <param name="GlobalId">The app's globally unique identifier (matches <c>OaUse_App.NetworkId</c>).</param>
/// <param name="Name">The app's display name.</param>
/// <param name="Version">The main version of the app (matches <c>OaData_App.MainVersion</c>).</param>
/// <param name="Description">A description of what the app does.</param>
/// <param name="Category">The category the app belongs to (first element of <c>OaData_App.Categories</c>).</param>
/// <param name="Role">The language the app is written in.</param>
/// <param name="Keywords">Search keywords attached to the app.</param>
/// <param name="Parameters">The app's parameters in the order they appear in the signature.</param>
namespace ApplicationLogic.Apps;

/// <summary>
/// Record equality compares Keywords and Parameters by list reference, so two instances with equal
/// contents but separate lists are not equal.
/// </summary>
public sealed record AppDocumentationDto(
    string GlobalId,
    string Name,
    string Version,
    string Description,
    string Category,
    string Role,
    List<string> Keywords,
    List<AppParameterDto> Parameters);

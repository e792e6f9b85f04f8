using System.Reflection;
using System.Text.Json;
using ApplicationLogic.Apps;
using ApplicationLogic.Licensing;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tree;
using TelraDor.Providers;

namespace TelraDor.Tests;

/// <summary>
/// The app-source tools are offered only in developer mode with a registered vendor key, which
/// nothing here can meet. The server shows them not offered; their answers are tested behind that
/// condition by calling the provider with the context, the condition (and the user's yes) answered
/// by a stand-in around it.
/// </summary>
public sealed class McpServerAppSourceTests(McpServerFixture fixture) : IClassFixture<McpServerFixture>
{
    /// <summary>The real context, with the developer-mode-and-vendor-key condition taken as met.</summary>
    public class BehindDeveloperKey : DispatchProxy
    {
        public IOaxMcpContext Inner { get; set; } = null!;

        /// <summary>
        /// Only the gate and approval members are answered here; every other member goes to the
        /// real context, so the tools read the fixture's real project. IsReviewableCustomApp holds
        /// exactly for apps whose signature fails to verify.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            nameof(IOaxMcpContext.GetAppSourceState) => OaxAppSourceState.Available,
            nameof(IOaxMcpContext.IsAppSourceOffered) => true,
            nameof(IOaxMcpContext.MayReadAppSource) => true,
            nameof(IOaxMcpContext.IsReviewableCustomApp) => ((AppNodeHandler)args![0]!).HasInvalidSignature,
            nameof(IOaxMcpContext.AskForApprovalAsync) => Task.FromResult(OaxApprovalState.Approved),
            _ => Call(method, args),
        };

        private object? Call(MethodInfo method, object?[]? args)
        {
            try
            {
                return method.Invoke(Inner, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the context's own exception instead of the reflection wrapper, so the
                // provider sees the type the real call threw.
                throw e.InnerException!;
            }
        }
    }

    private static Task<object> Run(IOaxSubToolProvider provider, string tool, object arguments)
    {
        // Round-trips the anonymous object through JSON so every argument arrives as a
        // JsonElement, as it would from a client.
        var args = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(JsonSerializer.Serialize(arguments))!;
        // Single throws if the provider has no tool of that name, or more than one.
        return provider.GetTools().Single(t => t.Name == tool).Handler(new OaxToolArguments(args, "test", "session-1"), CancellationToken.None);
    }

    [Fact]
    public async Task The_app_source_tools_are_not_offered_here_and_answer_behind_the_developer_key()
    {
        var context = fixture.Server.Context;
        Assert.DoesNotContain(fixture.Server.Registry.GetTools(), t => t.Name.Contains("app_source") || t.Name.Contains("custom_app"));
        Assert.Equal(OaxAppSourceState.NotDeveloperMode, context.GetAppSourceState());
        // Mode belongs to the application this class's fixture shares, so the finally block always
        // sets it back to User for the other tests.
        fixture.Application.Mode = ApplicationLogic.Application.ApplicationMode.Developer;
        try
        {
            Assert.Equal(OaxAppSourceState.NoVendorKey, context.GetAppSourceState());
            Assert.False(new AppSourceToolProvider(context).IsOffered());
        }
        finally
        {
            fixture.Application.Mode = ApplicationLogic.Application.ApplicationMode.User;
        }

        // A custom app: its vendor's signature does not verify here.
        var app = new CalculationApp("Custom", null!, null!, "own", SourceCodeLanguage.CSharp, BaseApp.Categories.Calculation,
            new TemplateVendorInfo("", Guid.NewGuid(), "Acme"), fixture.Project)
        {
            GlobalID = "custom_3d9b5f40-0000-4000-8000-000000000003",
            Signature = Convert.ToBase64String(new byte[] { 1, 2, 3, 4 }),
        };
        var node = AppNodeHandler.Create(app, fixture.Project);
        fixture.Project.RootNode.AddChild(node);
        node.RegisterNode();
        // The tools below list and mark the app only because this holds.
        Assert.True(node.HasInvalidSignature);

        var behind = DispatchProxy.Create<IOaxMcpContext, BehindDeveloperKey>();
        ((BehindDeveloperKey)(object)behind).Inner = context;
        var provider = new AppSourceToolProvider(behind);
        string id = fixture.IdOf(node);

        var list = (TelraDor.Contracts.OaxCustomAppListContract)await Run(provider, "oax_list_custom_apps", new { });
        string listed = TelraDor.Contracts.OaxContractSerializer.Serialize(list);
        Assert.Contains("custom_3d9b5f40", listed);
        Assert.Contains("usable", listed);

        var source = await Run(provider, "oax_get_app_source", new { localId = id });
        Assert.Contains("Main", TelraDor.Contracts.OaxContractSerializer.Serialize(source));

        // The hash must start unreviewed, or the True after marking would prove nothing.
        Assert.False(CustomAppReviews.IsReviewed(node.SignatureHash));
        await Run(provider, "oax_mark_custom_app", new { localId = id });
        Assert.True(CustomAppReviews.IsReviewed(node.SignatureHash));
        Assert.Equal("mcp", CustomAppReviews.All.Single(r => r.SignatureHash == node.SignatureHash).Via);
        // Removes the mark so the hash reads unreviewed again.
        CustomAppReviews.Unmark(node.SignatureHash);
    }
}

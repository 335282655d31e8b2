/*
 * Tests the controller's consent handling and its services step. With the imported material on
 * walls, RunServices contacts the locale's ProjectDataEndpoint and opens a window whose page lists
 * the project's name, address, site, totals and material. Consent is read through CheckHasConsent,
 * and revoking goes through the external-event queue. The constructor gives each test its own save
 * folder.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Autodesk.Revit.DB;
using Evleria.Galrolix.TextureGenerator.Controllers;
using Evleria.Galrolix.TextureGenerator.Models.SharedParameters;
using Evleria.Galrolix.TextureGenerator.Services.EventManager;
using Evleria.Galrolix.TextureGenerator.ViewModel;
using Xunit;

namespace Evleria.Galrolix.TextureGenerator.Tests;

public class ServicesTests
{
    /// <summary>
    /// Square metres per square foot, so n / SquareFeet turns n m² into square feet.
    /// </summary>
    private const double SquareFeet = 0.09290304;
    private readonly Document document = TestHost.NewDocument();
    private readonly IBaseLogicController controller = TestHost.Resolve<IBaseLogicController>();

    public ServicesTests()
    {
        Properties.Settings.Default.LanguageCode = "be-nl";
        Properties.Settings.Default.SavePath = Path.Combine(TestHost.Folder, Guid.NewGuid().ToString());
    }

    /// <summary>
    /// Blocks on the returned task, so each assertion sees the settled consent state.
    /// </summary>
    private bool HasConsent() => controller.CheckHasConsent(TestHost.App).Result;

    [Fact]
    public void ConsentIsGivenByAcceptingAndWithdrawnByRejectingOrRevoking()
    {
        var page = TestHost.Resolve<IWebviewWindowDataContext>().RevitJsObject;
        Assert.False(HasConsent());
        Assert.Throws<ArgumentException>(() => page.consent_view("privacy.html"));

        page.consent_accept();
        Assert.True(HasConsent());
        page.consent_reject();
        Assert.False(HasConsent());

        page.consent_accept();
        // Revoking needs the UIApplication, so it is queued and waited on. ReThrowIfNeeded then
        // surfaces a failure instead of letting the check below report it as a wrong answer.
        var revoke = new QueueItemAction { ActionToExecute = app => controller.RevokeConsent(app) };
        TestHost.Resolve<IRevitExternalEventManager>().EnqueueItem(revoke);
        revoke.Completed.WaitOne();
        revoke.ReThrowIfNeeded();
        Assert.False(HasConsent());
    }

    [Fact]
    public void ServicesSendTheProjectAndOpenItsServicesPage()
    {
        ImportTests.Import(ImportTests.Brick);
        var brick = ImportTests.Materials(document).Single();
        TestHost.InTransaction(document, () =>
        {
            document.ProjectInformation.SetParameterValue("PROJECT_NAME", "School");
            document.ProjectInformation.SetParameterValue("PROJECT_ADDRESS", "Kerkstraat 1");
            // SiteLocation takes radians; the page shows 51.2° and 4.4° rounded to 51° and 4°.
            document.SiteLocation.Latitude = 51.2 * Math.PI / 180;
            document.SiteLocation.Longitude = 4.4 * Math.PI / 180;
        });
        // Dividing by SquareFeet * 0.3048 turns m³ into cubic feet. The two walls give 100 + 20 =
        // 120 m² of area, 25 + 5 = 30 m³ of volume and 40 + 10 = 50 m² of brick, which are the
        // totals the page must show.
        Wall.Create(document, 100 / SquareFeet, 25 / (SquareFeet * 0.3048), new() { [brick.Id] = 40 / SquareFeet });
        Wall.Create(document, 20 / SquareFeet, 5 / (SquareFeet * 0.3048), new() { [brick.Id] = 10 / SquareFeet });

        controller.RunServices(TestHost.App).Wait();

        var vm = (IWebviewWindowDataContext)TestHost.Windows.Opened.Last().ViewModel;
        string page = TestHost.Server.Http.GetStringAsync(vm.Url).Result;
        Assert.StartsWith(TestHost.Server.BaseUrl + "/services/", vm.Url);
        // Besides the totals, the page must carry the project's name and address and a link text
        // with the imported texture's model code.
        foreach (var text in new[] { "School", "Kerkstraat 1 (51°, 4°)", "Total area 120 m², total volume 30 m³", "<h2>Rode gevelsteen</h2><p>50 m²</p>", ">GS-210-RD</a>" })
        {
            Assert.Contains(text, page);
        }
    }

    [Fact]
    public void ServicesFailWhenTheServerCantBeReached()
    {
        var locale = TestHost.Languages.Locales[0];
        string endpoint = locale.ProjectDataEndpoint;
        // Binds a free loopback port and stops it again, so the endpoint points at a port nothing
        // listens on and the connection fails.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        locale.ProjectDataEndpoint = $"http://127.0.0.1:{((IPEndPoint)closed.LocalEndpoint).Port}/api/projects";
        closed.Stop();
        int opened = TestHost.Windows.Opened.Count;
        try
        {
            Assert.ThrowsAny<HttpRequestException>(() => controller.RunServices(TestHost.App).GetAwaiter().GetResult());
            // A failed request opens no window.
            Assert.Equal(opened, TestHost.Windows.Opened.Count);
        }
        finally
        {
            // The locale object is shared by the whole run, so the endpoint is restored even when
            // an assertion fails.
            locale.ProjectDataEndpoint = endpoint;
        }
    }
}

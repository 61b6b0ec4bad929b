/*
 * Starts the program's main window, writes to its static log and calls the API's health check with
 * and without an Origin header. Together these tests check the order of log entries and that CORS
 * headers appear only for the set origin. Each test asserts on positions found with IndexOf and
 * LastIndexOf, so an ordering rule holds only when each entry is found (index zero or more) and
 * comes before the next.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows.Forms;
using CryptoSignerV1;
using Evnetra.PKI.Signer.Support;
using Xunit;

[Collection("Api")]
public class AppTests
{
    [Fact]
    public void MainWindowShowsTheLogOpeningAndTheHostAddress()
    {
        // Building the window must initialize the log and write the host address. Single() fails
        // the test if the window has anything other than exactly one TextBox.
        using (var window = new MainWindow())
        {
            string log = window.Controls.OfType<TextBox>().Single().Text;
            // LastIndexOf picks the newest opening line for today, because the static log may
            // already hold openings written by other tests in the shared collection.
            int opening = log.LastIndexOf(string.Format("] Log initialized [{0:dd/MM/yyy}]", DateTime.Now));
            // The host-address line must follow the opening line, so the window logs its address
            // only after initializing the log.
            Assert.True(opening >= 0 && opening < log.LastIndexOf("] " + Network.GetIP()));
        }
    }

    [Fact]
    public void LogShowsEntriesInOrderFromInitializeOn()
    {
        // With no box set, the write on the next line has no box to show in, and the new box below
        // must not pick it up later.
        Log.Initialize(null);
        Log.InApp.Write("before initialize");
        var box = new TextBox();
        Log.Initialize(box);
        Log.InApp.Write("first");
        Log.InCrypto.Write("second");
        Assert.DoesNotContain("before initialize", box.Text);
        // Crypto entries carry a "crypto: " prefix that app entries lack, so each entry can be
        // told apart while its order is checked.
        int opening = box.Text.LastIndexOf("] Log initialized"), first = box.Text.IndexOf("] first"), second = box.Text.IndexOf("] crypto: second");
        Assert.True(opening >= 0 && opening < first && first < second);
    }

    [Fact]
    public void HealthCheckAnswersOk()
    {
        // The request has no Origin header, so the answer must carry no CORS header at all.
        HttpResponseMessage answer = Api.Send(HttpMethod.Post, "test");
        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        Assert.Equal("OK", answer.Content.ReadAsStringAsync().Result);
        Assert.False(answer.Headers.Contains("Access-Control-Allow-Origin"));
    }

    [Fact]
    public void CorsAnswersThePreflightAndMarksTheAnswerForTheSetOriginsOnly()
    {
        // The preflight asks for POST with a content-type header, and the answer must echo back
        // the origin, the method and the header name.
        var preflight = new HttpRequestMessage(HttpMethod.Options, Api.Url + "test");
        preflight.Headers.Add("Origin", "http://example.test");
        preflight.Headers.Add("Access-Control-Request-Method", "POST");
        preflight.Headers.Add("Access-Control-Request-Headers", "content-type");
        HttpResponseMessage answer = Api.Send(preflight);
        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        Assert.Equal("http://example.test", answer.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Equal("POST", answer.Headers.GetValues("Access-Control-Allow-Methods").Single());
        Assert.Equal("content-type", answer.Headers.GetValues("Access-Control-Allow-Headers").Single());

        answer = Api.Send(HttpMethod.Post, "test", "http://example.test");
        Assert.Equal("OK", answer.Content.ReadAsStringAsync().Result);
        Assert.Equal("http://example.test", answer.Headers.GetValues("Access-Control-Allow-Origin").Single());

        // An origin outside the set gets an answer with no Allow-Origin header.
        answer = Api.Send(HttpMethod.Post, "test", "http://other.test");
        Assert.False(answer.Headers.Contains("Access-Control-Allow-Origin"));
    }
}

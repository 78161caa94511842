/*
 * xUnit tests for the shared HttpClient pool, the settings file it applies, server-level proxy
 * use, the named mutex guarding the pool and the static controller mode. Servers are loopback
 * listeners on ports the OS picks. Test parallelization is turned off because all of this state is
 * process-wide.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using lorrevia.com.Bridge.BRGWebProxy;
using lorrevia.com.Bridge.Common;
using Xunit;

// The pool, the mode and ServicePointManager are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lorrevia.com.Bridge.Tests {
  public class BridgeTests {
    private class Controller : HttpControlBase {
      public bool Called { get; private set; }

      protected override void Func_Call() {
        Called = true;
      }
    }

    /// <summary>
    /// Port 0 lets the OS choose a free port, which callers read back from LocalEndpoint.
    /// </summary>
    private static TcpListener doListen() {
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      return listener;
    }

    [Fact]
    public void PoolReusesMatchingClientAndDoesNotFollowRedirects() {
      TcpListener free = doListen();
      int port = ((IPEndPoint)free.LocalEndpoint).Port;
      // The listener is stopped only to free a known-unused port number for HttpListener to bind.
      free.Stop();
      HttpListener server = new HttpListener();
      server.Prefixes.Add("http://127.0.0.1:" + port + "/");
      server.Start();
      // Answers the first request with a 302 so the test can tell whether the client follows
      // redirects.
      Task serve = server.GetContextAsync().ContinueWith(t => {
        t.Result.Response.StatusCode = 302;
        t.Result.Response.RedirectLocation = "/elsewhere";
        t.Result.Response.Close();
      });

      StackHttpClient shc = StackHttpClient.GetStackHttpClient("127.0.0.1", port, 5000);
      StackHttpClient.SetStackHttpClient(shc);
      // A client handed back with Set comes out again for the same host, port and timeout, while a
      // different timeout yields another instance.
      Assert.Same(shc, StackHttpClient.GetStackHttpClient("127.0.0.1", port, 5000));
      Assert.NotSame(shc, StackHttpClient.GetStackHttpClient("127.0.0.1", port, 6000));

      HttpResponseMessage response = shc.HttpClient.GetAsync("http://127.0.0.1:" + port + "/").Result;
      // Seeing the 302 itself shows that pooled clients do not follow redirects.
      Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
      serve.Wait();
      server.Stop();
    }

    [Fact]
    public void ClearDisposesIdleClientsOnly() {
      StackHttpClient idle = StackHttpClient.GetStackHttpClient("clear.test", 1, 1000);
      StackHttpClient held = StackHttpClient.GetStackHttpClient("clear.test", 2, 1000);
      // Only idle goes back to the pool, so held stays out on loan.
      StackHttpClient.SetStackHttpClient(idle);

      StackHttpClient.ClearStackHttpClient();

      // Clear disposes pooled clients and nulls their HttpClient, and a client still on loan keeps
      // its own.
      Assert.Null(idle.HttpClient);
      Assert.NotNull(held.HttpClient);
    }

    [Fact]
    public void SettingsFileIsApplied() {
      // Getting clients applies the settings file; the assertions expect an ini with a limit of 10
      // and a 60000 ms lease for localhost,80 only.
      StackHttpClient.GetStackHttpClient("localhost", 80, 1000);
      StackHttpClient.GetStackHttpClient("127.0.0.1", 80, 1000);

      Assert.False(ServicePointManager.Expect100Continue);
      Assert.Equal(10, ServicePointManager.DefaultConnectionLimit);
      Assert.Equal(60000, ServicePointManager.FindServicePoint(new Uri("http://localhost:80/")).ConnectionLeaseTimeout);
      Assert.Equal(60000, ServicePointManager.FindServicePoint(new Uri("https://localhost:80/")).ConnectionLeaseTimeout);
      Assert.Equal(-1, ServicePointManager.FindServicePoint(new Uri("http://127.0.0.1:80/")).ConnectionLeaseTimeout);
    }

    [Fact]
    public void ProxyOfServerLevelIsUsed() {
      TcpListener proxy = doListen();
      HttpClientBase.WebProxyInfoLevelServer = new WebProxyInfo {
        UseProxyServer = true,
        ProxyAddress = "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port
      };
      StackHttpClient shc;
      try {
        shc = StackHttpClient.GetStackHttpClient("proxied.test", 80, 5000);
      } finally {
        // Restored in finally so later tests build clients without the proxy; the client made
        // above keeps its proxy.
        HttpClientBase.WebProxyInfoLevelServer = new WebProxyInfo();
      }
      Task<HttpResponseMessage> request = shc.HttpClient.GetAsync("http://proxied.test/page");
      Task<TcpClient> accept = proxy.AcceptTcpClientAsync();
      Assert.True(accept.Wait(5000));

      NetworkStream stream = accept.Result.GetStream();
      // A request through a proxy carries the absolute URI in its request line.
      string requestLine = new StreamReader(stream).ReadLine();
      byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 204 No Content\r\nConnection: close\r\n\r\n");
      stream.Write(answer, 0, answer.Length);

      Assert.Equal("GET http://proxied.test/page HTTP/1.1", requestLine);
      Assert.Equal(HttpStatusCode.NoContent, request.Result.StatusCode);
      accept.Result.Close();
      proxy.Stop();
    }

    [Fact]
    public void PoolWaitsForHeldMutex() {
      Task<StackHttpClient> get;
      // Holding the same named mutex the pool uses keeps GetStackHttpClient waiting until this
      // block ends.
      using (new WaitMutex("lorrevia.com.Bridge.Common.StackHttpClient", WaitMutex.MutexRangeCode.Ltd_HttpCore)) {
        get = Task.Run(() => StackHttpClient.GetStackHttpClient("mutex.test", 80, 1000));
        Assert.False(get.Wait(500));
      }
      Assert.True(get.Wait(5000));
    }

    [Fact]
    public void ModeIsProcessWideAndRunCallsFuncCall() {
      // GenealCode is expected as the starting mode and is set back after the switch, since the
      // mode is static.
      Assert.True(HttpControlBase.IsGenealCode);
      HttpControlBase.ProcessMode = HttpControlBase.ProcessModeCode.ASPNET;
      Assert.False(HttpControlBase.IsGenealCode);
      HttpControlBase.ProcessMode = HttpControlBase.ProcessModeCode.GenealCode;

      Controller controller = new Controller();
      controller.Run();
      Assert.True(controller.Called);
    }
  }
}

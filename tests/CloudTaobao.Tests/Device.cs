using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Text;
using System.Text.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudTaobaoTests;

public static class D
{
    public static readonly Marketplace.Server Server = Start();

    static Marketplace.Server Start()
    {
        // The test thread blocks a pool thread while the phone runs; the app's callbacks need others at once.
        System.Threading.ThreadPool.SetMinThreads(16, 16);
        var s = Marketplace.Server.Start(0);
        HttpClient.DefaultProxy = WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + s.Port);
        return s;
    }

    static readonly string Root = Directory.CreateTempSubdirectory("cloudtaobao-").FullName;
    static int dirs = Clean();

    static int Clean()
    {
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Root, true);
        return 0;
    }

    public static string Dir() => Directory.CreateDirectory(Path.Combine(Root, (++dirs).ToString())).FullName;

    // Runs the phone on the script (strings, or Func<string> read when their turn comes); item 0 holds
    // the start's lines, item k the lines the k-th command wrote.
    public static List<string[]> Run(string dir, params object[] script)
    {
        _ = Server;
        var output = new StringWriter();
        PhoneHost.Phone.Run(new Script(script), output, dir);
        var steps = new List<List<string>> { new() };
        foreach (string line in output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).SkipLast(1))
            if (line.StartsWith("> ")) steps.Add(new());
            else steps[^1].Add(line);
        return steps.Select(s => s.ToArray()).ToList();
    }

    public static string SignedIn()
    {
        string dir = Dir();
        Assert.Contains("[退出]", Run(dir, "tap 登录", "show")[2]);
        return dir;
    }

    public static string[] Log()
    {
        lock (Server.Log) return Server.Log.ToArray();
    }

    // A browser of its own, signed in on the sign-in page: the client and its chat sid.
    public static (HttpClient, string) Web()
    {
        var jar = new CookieContainer();
        var web = new HttpClient(new HttpClientHandler { CookieContainer = jar });
        var login = JsonDocument.Parse(web.GetStringAsync("http://api.m.taobao.com/rest/api2.do?api=com.taobao.wireless.mtop.getLoginUrl&data="
            + Uri.EscapeDataString("{\"appkey\":\"YOUR_APP_KEY\"}")).Result);
        web.GetAsync(login.RootElement.GetProperty("data").GetProperty("url").GetString()).Wait();
        return (web, jar.GetCookies(new Uri("http://wangwang.wap.taobao.com/"))["cookie2"].Value);
    }

    public static string Base64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

    sealed class Script(object[] lines) : TextReader
    {
        int next;

        public override string ReadLine()
        {
            if (next == lines.Length)
                return null;
            object line = lines[next++];
            return line is Func<string> f ? f() : (string)line;
        }
    }
}

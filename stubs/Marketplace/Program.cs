// Stand-in for the marketplace's servers: the command that starts them on their own.
namespace Marketplace;

static class Cli
{
    static void Main(string[] a)
    {
        int port = 0; string user = null, state = null;
        for (int k = 0; k + 1 < a.Length; k++)
            if (a[k] == "--port") port = int.Parse(a[++k]);
            else if (a[k] == "--user") user = a[++k];
            else if (a[k] == "--state") state = a[++k];
        using var s = Server.Start(port, user, Console.WriteLine, state);
        Console.WriteLine($"marketplace listening on 127.0.0.1:{s.Port}");
        Thread.Sleep(Timeout.Infinite);
    }
}

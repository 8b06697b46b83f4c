/*
 * Starts a bundled Node server and opens the game in a browser app window, with one running copy
 * per user session. Main holds a named mutex, runs Launch, and shows any exception's message in an
 * error box. Launch checks the bundled files and finds a browser. It then starts the server with
 * redirected standard input and output, and waits for the server to print the game URL. It opens
 * the browser and waits for it to close, then closes the server's standard input and kills the
 * server if it hasn't exited within three seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

internal static class Launcher
{
    private const string GameUrl = "http://127.0.0.1:42793/";

    [STAThread]
    private static void Main()
    {
        bool isFirstInstance;
        using (var instanceLock = new Mutex(true, "Local\\TailTurnRacingDesktop", out isFirstInstance))
        {
            // A second launch returns at once and shows nothing; the first copy owns the mutex
            // until Launch returns or throws.
            if (!isFirstInstance) return;
            try
            {
                Launch();
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, "꼬리턴 레이싱 PC", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                instanceLock.ReleaseMutex();
            }
        }
    }

    private static void Launch()
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        string node = Path.Combine(root, "runtime", "node.exe");
        string server = Path.Combine(root, "server.mjs");
        if (!File.Exists(node) || !File.Exists(server))
            throw new InvalidOperationException("압축 파일 전체를 같은 폴더에 풀고 다시 실행해 주세요.");

        string browser = FindBrowser();
        string browserData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TailTurnRacing", "Browser");
        Directory.CreateDirectory(browserData);

        var serverStart = new ProcessStartInfo(node, "server.mjs --parent-stdin")
        {
            WorkingDirectory = root,
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        // This must match the port in GameUrl, because the server's first output line is compared
        // with that exact string.
        serverStart.EnvironmentVariables["TAILTURN_PC_PORT"] = "42793";

        using (Process serverProcess = Process.Start(serverStart))
        {
            try
            {
                var firstLine = serverProcess.StandardOutput.ReadLineAsync();
                // Fails after 10 seconds, on any other first line, or when output ends early and
                // the result is null.
                if (!firstLine.Wait(10000) || firstLine.Result != GameUrl)
                    throw new InvalidOperationException("게임을 시작하지 못했습니다. 포트 42793을 사용하는 프로그램을 종료한 뒤 다시 실행해 주세요.");

                string browserArgs = "--app=" + GameUrl + " --user-data-dir=\"" + browserData + "\" --no-first-run --disable-background-mode";
                var browserStart = new ProcessStartInfo(browser, browserArgs) { UseShellExecute = false };
                // Blocks here for the whole game session; the finally block runs once the browser
                // process exits.
                using (Process browserProcess = Process.Start(browserStart)) browserProcess.WaitForExit();
            }
            finally
            {
                serverProcess.StandardInput.Close();
                if (!serverProcess.WaitForExit(3000)) serverProcess.Kill();
            }
        }
    }

    private static string FindBrowser()
    {
        string[] roots =
        {
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
        };
        string[] relative =
        {
            @"Microsoft\Edge\Application\msedge.exe",
            @"Google\Chrome\Application\chrome.exe"
        };
        // Browsers form the outer loop, so the first entry in relative wins if it is in any root,
        // checked in roots order.
        foreach (string part in relative)
        foreach (string root in roots)
        {
            string path = Path.Combine(root, part);
            if (File.Exists(path)) return path;
        }
        throw new InvalidOperationException("Microsoft Edge 또는 Google Chrome을 설치한 뒤 다시 실행해 주세요.");
    }
}

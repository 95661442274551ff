/*
 * Turns an iOS app binary plus the lifter and runtime sources into one native Windows executable,
 * working only under the data and install directories. Build checks inputs and free space,
 * computes the stamp and removes the old stamp file, then runs EnsureTool for each pinned archive,
 * carves the ARM code with Armv7Slice, runs the Python lifter, compiles every C file on a thread
 * pool and links the objects. Every child process goes through RunTool. The stamp file is written
 * only after the new executable is in place, and IsBuilt compares it with a freshly computed
 * Stamp.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

// Builds the native game from the rebuild + recomp source dropped next to launcher.exe:
//   - fetch pinned tools (python, zig, capstone) into <data>/cache/tools, verify SHA-256
//   - lift the Mach-O armv7 slice of the user's .ipa with recomp/lifter/lift_t2.py
//   - compile the lifted C plus the native runtime (recomp/runtime) with zig to one EXE
// Everything runs inside the data directory; nothing needs a system install.
// Build throws BuildError with a user-facing message.
class BuildError : Exception {
    /// <summary>
    /// Numeric category of the failure: 3 bad game binary, 20 download error, 21 checksum mismatch,
    /// 22 lift, 23 compile or link, 24 disk space, 25 missing recomp folder, 26 cancelled.
    /// </summary>
    public readonly int Code;
    public BuildError(int code, string msg) : base(msg) { Code = code; }
}

static class Builder {
    /// <summary>
    /// Part of the stamp string, so changing it makes IsBuilt reject every existing build.
    /// </summary>
    public const string BuildVersion = "1";

    /// <summary>
    /// frac runs from 0 to 1 across the phases: tools 0–0.30, lift 0.30–0.45, compile 0.45–0.95,
    /// link 0.95, done 1.0. It is also called from worker threads and from process-output
    /// callbacks.
    /// </summary>
    public delegate void Progress(double frac, string text);

    sealed class Tool {
        /// <summary>
        /// Folder is the subdirectory of the tools dir that receives the files and the stamp. Strip
        /// is a prefix removed from archive entry names, and entries without it are skipped. Size
        /// is the fallback download total when the server sends no length.
        /// </summary>
        public string Name, Url, Sha256, Folder, Strip;
        public long Size;
        public Tool(string name, string url, string sha, long size, string folder, string strip) {
            Name = name; Url = url; Sha256 = sha; Size = size; Folder = folder; Strip = strip;
        }
    }
    static readonly Tool Python = new Tool(
        "Python 3.14.8",
        "https://www.python.org/ftp/python/3.14.8/python-3.14.8-embed-amd64.zip",
        "a93abe456ab01bd96d7a085b3cdb6566b3063f4241360d114142fbdb07f0a310",
        12601679, "python", null);
    /// <summary>
    /// Extracts into the same "python" folder as the interpreter, so its package sits beside it.
    /// This is why only the zig folder is wiped before extraction.
    /// </summary>
    static readonly Tool Capstone = new Tool(
        "Capstone 5.0.7",
        "https://files.pythonhosted.org/packages/70/39/2138d890a8e827636b9de9924fbc8527fe83e38b6d26605b30ac55e30ebe/capstone-5.0.7-py3-none-win_amd64.whl",
        "4ab8bcb7da8f221ff45926ca168ca33e76f7237d06fbf3c10780002faa2670e1",
        1272204, "python", null);
    /// <summary>
    /// Strip drops the archive's top-level folder, so zig.exe lands at tools/zig/zig.exe, which is
    /// the path Build uses.
    /// </summary>
    static readonly Tool Zig = new Tool(
        "Zig 0.17.1",
        "https://ziglang.org/download/0.17.1/zig-x86_64-windows-0.17.1.zip",
        "b03f477a1943673e02aca0f570e8030dffd536ce1f45cbc4d3326ec31159562e",
        100343666, "zig", "zig-x86_64-windows-0.17.1/");

    /// <summary>
    /// Each name becomes a "-l" switch on the final link command, in this order.
    /// </summary>
    static readonly string[] Libs = { "opengl32", "user32", "gdi32", "dbghelp", "winmm", "ole32", "dinput8", "dxguid" };

    /// <summary>
    /// Shorthand for the translation lookup used by every user-facing message below.
    /// </summary>
    static string T(string pt) => I18n.T(pt);

    public static string ExePath(string installDir) => Path.Combine(installDir, "xenowerk.exe");
    /// <summary>
    /// Holds the exact Stamp string of the build that produced the executable next to it.
    /// </summary>
    static string StampPath(string installDir) => Path.Combine(installDir, "xenowerk.build");

    /// <summary>
    /// Hashes, for every .py, .c and .h file under recomp, its relative path plus a newline and
    /// then its bytes. Files are sorted ordinally, so directory enumeration order cannot change the
    /// hash, and the path is included, so renames change it. The result looks like "v1 game=&lt;64
    /// hex&gt; recomp=&lt;16 hex&gt;". It throws if recomp or the game binary is missing.
    /// </summary>
    public static string Stamp(string installDir, string appDir) {
        string recomp = Path.Combine(installDir, "recomp");
        var files = new List<string>();
        foreach (string f in Directory.GetFiles(recomp, "*", SearchOption.AllDirectories)) {
            // Drops the recomp prefix and its separator and normalizes to '/', so the hashed path
            // does not depend on the platform separator.
            string rel = f.Substring(recomp.Length + 1).Replace('\\', '/');
            if (rel.EndsWith(".py", StringComparison.OrdinalIgnoreCase)
                || rel.EndsWith(".c", StringComparison.OrdinalIgnoreCase)
                || rel.EndsWith(".h", StringComparison.OrdinalIgnoreCase))
                files.Add(rel);
        }
        files.Sort(StringComparer.Ordinal);
        using (var sha = SHA256.Create()) {
            foreach (string rel in files) {
                byte[] p = Encoding.UTF8.GetBytes(rel + "\n");
                sha.TransformBlock(p, 0, p.Length, null, 0);
                byte[] b = File.ReadAllBytes(Path.Combine(recomp, rel.Replace('/', Path.DirectorySeparatorChar)));
                sha.TransformBlock(b, 0, b.Length, null, 0);
            }
            // An empty final block finishes the hash so sha.Hash can be read.
            sha.TransformFinalBlock(new byte[0], 0, 0);
            // Keeps only the first 16 hex characters, which are 64 bits of the digest.
            string h = BitConverter.ToString(sha.Hash).Replace("-", "").ToLowerInvariant().Substring(0, 16);
            return "v" + BuildVersion + " game=" + Sha256File(Path.Combine(appDir, "Xenowerk")) + " recomp=" + h;
        }
    }

    /// <summary>
    /// Any exception, such as a missing recomp folder, counts as not built.
    /// </summary>
    public static bool IsBuilt(string installDir, string appDir) {
        try {
            if (!File.Exists(ExePath(installDir)) || !File.Exists(StampPath(installDir))) return false;
            return File.ReadAllText(StampPath(installDir)).Trim() == Stamp(installDir, appDir);
        } catch { return false; }
    }

    /// <summary>
    /// Preconditions: recomp/lifter/lift_t2.py, recomp/runtime and the game binary must exist.
    /// cancelled is polled between steps and inside every RunTool.
    /// </summary>
    public static void Build(string installDir, string dataDir, string appDir, Progress progress, Func<bool> cancelled) {
        string recomp = Path.Combine(installDir, "recomp");
        string lifter = Path.Combine(recomp, "lifter");
        string runtime = Path.Combine(recomp, "runtime");
        if (!File.Exists(Path.Combine(lifter, "lift_t2.py")) || !Directory.Exists(runtime))
            throw new BuildError(25, T("A pasta recomp não está ao lado do launcher. Extraia o zip do lançamento inteiro de novo."));
        string appExe = Path.Combine(appDir, "Xenowerk");
        if (!File.Exists(appExe))
            throw new BuildError(3, T("O executável Xenowerk do jogo não foi encontrado. Escolha o .ipa do Xenowerk 2.0.7 de novo."));

        string tools = Path.Combine(dataDir, "cache", "tools");
        string work = Path.Combine(dataDir, "cache", "build");
        Directory.CreateDirectory(tools);
        // 1500 MB is 1,572,864,000 bytes, and the message shows need >> 20, which is 1500.
        CheckFreeSpace(Path.Combine(dataDir, "cache"), 1500L * 1048576);

        // Computed before anything runs, so the stamp reflects the sources this build actually
        // uses.
        string stamp = Stamp(installDir, appDir);
        TryDelete(StampPath(installDir)); // invalidate until this build fully succeeds

        // 1. tools
        EnsureTool(Python, tools, 0.00, 0.04, progress, cancelled);
        EnsureTool(Capstone, tools, 0.04, 0.05, progress, cancelled);
        // Zig gets the widest share of the bar (0.05–0.30) because its archive is by far the
        // largest.
        EnsureTool(Zig, tools, 0.05, 0.30, progress, cancelled);
        string py = Path.Combine(tools, "python");
        string zig = Path.Combine(tools, "zig", "zig.exe");
        // the embedded distribution ignores PYTHONPATH; drop our paths into its ._pth
        foreach (string pth in Directory.GetFiles(py, "python*._pth"))
            File.WriteAllText(pth, Path.GetFileNameWithoutExtension(pth) + ".zip\r\n.\r\n" + lifter + "\r\n");

        // 2. lift
        if (Directory.Exists(work)) Directory.Delete(work, true);
        // The work tree was just wiped, so .c files left from an earlier lift cannot reach the
        // compile list.
        string src = Path.Combine(work, "src"), objDir = Path.Combine(work, "obj");
        Directory.CreateDirectory(src);
        Directory.CreateDirectory(objDir);
        string slice = Path.Combine(work, "xenowerk_armv7.bin");
        File.WriteAllBytes(slice, Armv7Slice(File.ReadAllBytes(appExe)));
        progress(0.30, T("Traduzindo o código do jogo para C"));
        var log = new StringBuilder();
        // Parses progress lines such as "lifted 300 / 1200", which map to 0.30 + 0.15 * 300 / 1200
        // = 0.3375. Math.Max avoids dividing by a zero total.
        var re = new Regex(@"^lifted (\d+) / (\d+)");
        // PYTHONHASHSEED=0 fixes Python's string hashing so repeated lifts order things the same
        // way, and PYTHONDONTWRITEBYTECODE stops .pyc files from being written next to the lifter.
        int lrc = RunTool(Path.Combine(py, "python.exe"),
            Q(Path.Combine(lifter, "lift_t2.py")) + " " + Q(slice) + " " + Q(src),
            work, new Dictionary<string, string> { { "PYTHONHASHSEED", "0" }, { "PYTHONDONTWRITEBYTECODE", "1" } },
            l => { lock (log) { log.AppendLine(l); } var m = re.Match(l); if (m.Success) progress(0.30 + 0.15 * double.Parse(m.Groups[1].Value) / Math.Max(1.0, double.Parse(m.Groups[2].Value)), T("Traduzindo o código do jogo para C")); },
            cancelled);
        if (cancelled()) throw new BuildError(26, T("Cancelado."));
        // A zero exit code alone is not enough: func_table.c must also have been produced.
        if (lrc != 0 || !File.Exists(Path.Combine(src, "func_table.c")))
            throw new BuildError(22, T("A tradução do código do jogo falhou (código ") + lrc + ").\n" + Tail(log.ToString(), 6));
        // Even after a clean exit, any "lift failure" text in the lifter output makes the build
        // fail.
        if (log.ToString().Contains("lift failure"))
            throw new BuildError(22, T("A tradução do código do jogo falhou: algumas funções não puderam ser lidas. Este é o .ipa do Xenowerk 2.0.7?"));

        // 3. compile
        var env = new Dictionary<string, string> {
            { "ZIG_GLOBAL_CACHE_DIR", Path.Combine(dataDir, "cache", "zig-global") },
            { "ZIG_LOCAL_CACHE_DIR", Path.Combine(dataDir, "cache", "zig-local") },
        };
        // translation units, keyed by source name so the output object path matches the translation unit
        var jobs = new List<string[]>(); // src .c path, out .o path, extra zig args
        // Lifted files are compiled at -O1 and runtime files at -O2. Runtime objects get an rt_
        // prefix so a runtime file sharing a name with a lifted file cannot overwrite its object.
        // -fwrapv makes signed overflow wrap.
        foreach (string f in Directory.GetFiles(src, "*.c"))
            jobs.Add(new[] { f, Path.Combine(objDir, Path.GetFileNameWithoutExtension(f) + ".o"),
                "-target x86_64-windows-gnu -c -w -g0 -fwrapv -fno-strict-aliasing -fno-sanitize=all -O1 -I" + Q(src) + " -I" + Q(runtime) });
        foreach (string f in Directory.GetFiles(runtime, "*.c"))
            jobs.Add(new[] { f, Path.Combine(objDir, "rt_" + Path.GetFileNameWithoutExtension(f) + ".o"),
                "-target x86_64-windows-gnu -c -w -g0 -fwrapv -fno-strict-aliasing -fno-sanitize=all -O2 -I" + Q(src) + " -I" + Q(runtime) });
        // Sorting by source size hands the longest compiles out first, so no worker is left
        // running one big file at the end.
        jobs.Sort((a, b) => new FileInfo(b[0]).Length.CompareTo(new FileInfo(a[0]).Length)); // big first

        progress(0.45, T("Preparando o compilador (só na primeira vez)"));
        var first = new StringBuilder();
        {
            // One serial compile and link of a trivial program proves zig starts and can target
            // Windows before any worker runs. A failure here reports code 23 with the last six
            // output lines.
            string probe = Path.Combine(work, "probe.c");
            File.WriteAllText(probe, "int main(void){return 0;}\n");
            int rc = RunTool(zig, "cc -target x86_64-windows-gnu -o " + Q(Path.Combine(work, "probe.exe")) + " " + Q(probe),
                work, env, l => { lock (first) { first.AppendLine(l); } }, cancelled);
            if (cancelled()) throw new BuildError(26, T("Cancelado."));
            if (rc != 0) throw new BuildError(23, T("O compilador não iniciou.") + "\n" + Tail(first.ToString(), 6));
        }

        // gnext starts at -1 so the first Interlocked.Increment yields job 0. It hands each index
        // to exactly one worker. failed stops workers from taking new jobs, and done drives the
        // progress count.
        int done = 0, failed = 0, gnext = -1;
        string firstError = null;
        // Between 1 and 16 workers, capped by the processor count.
        int workers = Math.Max(1, Math.Min(Environment.ProcessorCount, 16));
        var pool = new List<Thread>();
        for (int w = 0; w < workers; w++) {
            var th = new Thread(delegate () {
                for (;;) {
                    int i = Interlocked.Increment(ref gnext);
                    // Workers that draw an index past the end, or that see a failure or
                    // cancellation, just exit.
                    if (i >= jobs.Count || Volatile.Read(ref failed) != 0 || cancelled()) return;
                    var j = jobs[i];
                    var outp = new StringBuilder();
                    int rc = RunTool(zig, "cc " + j[2] + " -o " + Q(j[1]) + " " + Q(j[0]),
                        work, env, l => { lock (outp) { outp.AppendLine(l); } }, cancelled);
                    if (rc != 0 || !File.Exists(j[1])) {
                        // Only the thread that first flips failed from 0 to 1 records firstError.
                        // Later failures leave it unchanged.
                        if (Interlocked.Exchange(ref failed, 1) == 0)
                            firstError = Path.GetFileName(j[0]) + ": " + Tail(outp.ToString(), 6);
                        return;
                    }
                    int c = Interlocked.Increment(ref done);
                    // With 200 jobs and c = 10, progress is 0.45 + 0.50 * 10 / 200 = 0.475.
                    progress(0.45 + 0.50 * c / jobs.Count, T("Compilando") + " (" + c + "/" + jobs.Count + ")");
                }
            });
            // Background threads do not keep the process alive if the caller exits.
            th.IsBackground = true;
            th.Start();
            pool.Add(th);
        }
        foreach (Thread th in pool) th.Join();
        // Cancellation is checked before failed, because a killed compile returns -2 and also sets
        // failed. A cancel is therefore reported as code 26, not as a compile error.
        if (cancelled()) throw new BuildError(26, T("Cancelado."));
        if (failed != 0) throw new BuildError(23, T("A compilação falhou.") + "\n" + firstError);

        progress(0.95, T("Gerando o xenowerk.exe"));
        string outExe = Path.Combine(work, "xenowerk.exe");
        // The link runs with objDir as the working directory and passes bare object names, which
        // keeps the command line short. Objects follow the sorted job order.
        var link = new StringBuilder("cc -target x86_64-windows-gnu -o " + Q(outExe));
        foreach (string[] j in jobs) link.Append(' ').Append(Q(Path.GetFileName(j[1])));
        foreach (string lib in Libs) link.Append(" -l").Append(lib);
        link.Append(" -Wl,--stack,67108864"); // 64 MB stack
        var lk = new StringBuilder();
        int lnk = RunTool(zig, link.ToString(), objDir, env, l => { lock (lk) { lk.AppendLine(l); } }, cancelled);
        if (cancelled()) throw new BuildError(26, T("Cancelado."));
        if (lnk != 0 || !File.Exists(outExe))
            throw new BuildError(23, T("A geração do xenowerk.exe falhou.") + "\n" + Tail(lk.ToString(), 6));

        // Move first, stamp last: a build that stops anywhere before this point leaves no stamp,
        // so IsBuilt stays false.
        string final = ExePath(installDir);
        TryDelete(final);
        File.Move(outExe, final);
        File.WriteAllText(StampPath(installDir), stamp);
        // Failing to remove the work tree does not fail a build that already succeeded.
        try { Directory.Delete(work, true); } catch { }
        progress(1.0, T("Jogo pronto"));
    }

    /// <summary>
    /// Wraps the text in double quotes so paths with spaces stay one argument.
    /// </summary>
    static string Q(string s) { return "\"" + s + "\""; }

    static void TryDelete(string f) {
        try { if (File.Exists(f)) File.Delete(f); } catch { }
    }

    static string Tail(string s, int n) {
        string[] a = s.Replace("\r", "").TrimEnd('\n').Split('\n');
        return string.Join("\n", a, Math.Max(0, a.Length - n), Math.Min(n, a.Length));
    }

    /// <summary>
    /// Only the BuildError for too little space escapes. Other errors are swallowed, such as a root
    /// DriveInfo cannot read, so the check is skipped.
    /// </summary>
    static void CheckFreeSpace(string dir, long need) {
        try {
            string root = Path.GetPathRoot(Path.GetFullPath(dir));
            var d = new DriveInfo(root);
            if (d.AvailableFreeSpace < need)
                throw new BuildError(24, T("Espaço livre insuficiente em ") + root + " (" + (need >> 20) + T(" MB necessários para preparar o jogo)."));
        } catch (BuildError) { throw; } catch { }
    }

    /// <summary>
    /// Lowercase hex without dashes, the same form as Tool.Sha256, so the two compare directly.
    /// </summary>
    public static string Sha256File(string path) {
        using (var fs = File.OpenRead(path)) using (var sha = SHA256.Create())
            return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
    }

    // Pull the 32-bit ARM slice out of the app binary (it may be a FAT/universal build).
    static byte[] Armv7Slice(byte[] f) {
        // Fewer than 8 bytes cannot hold the magic and the architecture count.
        if (f.Length < 8) throw new BuildError(3, T("O executável Xenowerk do jogo está danificado."));
        if (f[0] == 0xCA && f[1] == 0xFE && f[2] == 0xBA && f[3] == 0xBE) {
            // The fat header is big-endian: a count at offset 4, then 20-byte records with CPU
            // type at +0, offset at +8 and size at +12. For i = 1, the record starts at 28 and the
            // offset is read at 36.
            uint n = BE(f, 4);
            for (uint i = 0; i < n; i++) {
                int o = 8 + 20 * (int)i;
                // The first record with CPU type 12 is taken, and its subtype is not looked at.
                if (BE(f, o) == 12 /* ARM */) {
                    uint off = BE(f, o + 8), sz = BE(f, o + 12);
                    // Adding in long keeps offset + size from wrapping in uint. An out-of-range
                    // slice ends the loop and falls through to the "no armv7" error.
                    if (off + (long)sz > f.Length) break;
                    var s = new byte[sz];
                    Buffer.BlockCopy(f, (int)off, s, 0, (int)sz);
                    return s;
                }
            }
            throw new BuildError(3, T("O executável do jogo não tem código armv7. Escolha o .ipa do Xenowerk 2.0.7."));
        }
        // A thin file with this magic is returned whole. Any other first four bytes are rejected.
        if (f[0] == 0xCE && f[1] == 0xFA && f[2] == 0xED && f[3] == 0xFE) return f; // already thin
        throw new BuildError(3, T("O executável Xenowerk do jogo não é um arquivo Mach-O. Escolha o .ipa do Xenowerk 2.0.7."));
    }

    /// <summary>
    /// Reads four bytes at o as a big-endian unsigned integer.
    /// </summary>
    static uint BE(byte[] b, int o) { return ((uint)b[o] << 24) | ((uint)b[o + 1] << 16) | ((uint)b[o + 2] << 8) | b[o + 3]; }

    // Run a process, streaming merged stdout/stderr to the callback per line. Returns exit code,
    // or -1 if it could not start, or -2 if cancelled (which the caller turns into a BuildError).
    static int RunTool(string exe, string args, string cwd, Dictionary<string, string> env,
            Action<string> line, Func<bool> cancelled) {
        // stdout and stderr both feed the same callback from reader threads, which is why every
        // caller locks its StringBuilder.
        var psi = new ProcessStartInfo(exe, args) {
            WorkingDirectory = cwd, UseShellExecute = false, CreateNoWindow = true,
            RedirectStandardOutput = true, RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8
        };
        if (env != null) foreach (var kv in env) psi.EnvironmentVariables[kv.Key] = kv.Value;
        using (var p = new Process { StartInfo = psi }) {
            // Null Data marks the end of a stream and is not passed on.
            p.OutputDataReceived += (s, e) => { if (e.Data != null) line(e.Data); };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) line(e.Data); };
            try {
                p.Start();
            } catch (Exception ex) {
                line(ex.Message);
                return -1;
            }
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // Polls every 250 ms. On cancel it kills the process, waits for it to end and returns
            // -2.
            while (!p.WaitForExit(250)) if (cancelled()) { try { p.Kill(); } catch { } p.WaitForExit(); return -2; }
            // The untimed wait lets the redirected output finish draining before ExitCode is read.
            p.WaitForExit();
            return p.ExitCode;
        }
    }

    // Fetch one pinned archive into the tools dir (verified by SHA-256, cached by stamp) and
    // extract it. A checksum mismatch fails loudly instead of running the wrong toolchain.
    static void EnsureTool(Tool t, string tools, double p0, double p1, Progress progress, Func<bool> cancelled) {
        // The stamp is "." + archive file name + ".ok" inside the tool's folder, and holds the
        // expected hash. Python and Capstone share a folder but get separate stamps. A matching
        // stamp skips both download and extraction.
        string stamp = Path.Combine(tools, t.Folder, "." + Path.GetFileName(new Uri(t.Url).AbsolutePath) + ".ok");
        if (File.Exists(stamp) && File.ReadAllText(stamp).Trim() == t.Sha256) return;

        string dl = Path.Combine(tools, "download");
        Directory.CreateDirectory(dl);
        string zip = Path.Combine(dl, Path.GetFileName(new Uri(t.Url).AbsolutePath));
        string part = zip + ".part";
        // A cached archive is reused only if its hash still matches. Otherwise it is deleted and
        // downloaded again.
        if (!File.Exists(zip) || Sha256File(zip) != t.Sha256) {
            TryDelete(zip);
            // Sets TLS 1.2 for the whole process before the request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try {
                var req = (HttpWebRequest)WebRequest.Create(t.Url);
                req.UserAgent = "XenoRecomp-Builder";
                // Timeout limits the wait for the response to 30 seconds. ReadWriteTimeout limits
                // each read to 60 seconds.
                req.Timeout = 30000; req.ReadWriteTimeout = 60000;
                using (WebResponse resp = req.GetResponse())
                using (Stream ins = resp.GetResponseStream())
                using (FileStream outs = File.Create(part)) {
                    long total = resp.ContentLength > 0 ? resp.ContentLength : t.Size, got = 0;
                    var buf = new byte[65536];
                    int n;
                    var sw = Stopwatch.StartNew();
                    long lastSec = -1;
                    while ((n = ins.Read(buf, 0, buf.Length)) > 0) {
                        if (cancelled()) throw new BuildError(26, T("Cancelado."));
                        outs.Write(buf, 0, n);
                        got += n;
                        // Reports at most once per elapsed second. Downloading covers 90% of the
                        // tool's range: Zig half downloaded gives 0.05 + 0.25 * 0.9 * 0.5 =
                        // 0.1625.
                        long sec = sw.ElapsedMilliseconds / 1000;
                        if (sec != lastSec) {
                            lastSec = sec;
                            progress(p0 + (p1 - p0) * 0.9 * got / Math.Max(1L, total),
                                T("Baixando ") + t.Name + " (" + (got >> 20) + "/" + (total >> 20) + " MB)");
                        }
                    }
                }
            } catch (BuildError) {
                // The partial file is removed on cancel or error, so only a fully verified archive
                // ever gets the final name.
                TryDelete(part);
                throw;
            } catch (Exception e) {
                TryDelete(part);
                throw new BuildError(20, T("Não consegui baixar ") + t.Name + " (" + e.Message + T("). Verifique a conexão com a internet e tente de novo.") + "\n" + t.Url);
            }
            // The hash is checked on the .part file, before the rename, so a damaged download
            // never becomes the cached archive.
            if (Sha256File(part) != t.Sha256) {
                TryDelete(part);
                throw new BuildError(21, T("O download de ") + t.Name + T(" veio danificado (o SHA-256 não confere). Tente de novo.") + "\n" + t.Url);
            }
            File.Move(part, zip);
        }

        progress(p0 + (p1 - p0) * 0.9, T("Extraindo ") + t.Name);
        string dest = Path.Combine(tools, t.Folder);
        // Only the zig folder is wiped before extraction. Wiping python would erase Capstone or
        // the interpreter, since they share it.
        if (t.Folder == "zig" && Directory.Exists(dest)) Directory.Delete(dest, true);
        Directory.CreateDirectory(dest);
        // Trailing separator stops a sibling such as "zig2" from passing the prefix check.
        string root = Path.GetFullPath(dest).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // Wheel metadata under .dist-info/ is not extracted.
        bool wheel = zip.EndsWith(".whl", StringComparison.OrdinalIgnoreCase);
        using (ZipArchive za = ZipFile.OpenRead(zip)) {
            foreach (ZipArchiveEntry e in za.Entries) {
                string name = e.FullName;
                if (t.Strip != null) {
                    if (!name.StartsWith(t.Strip, StringComparison.Ordinal)) continue;
                    name = name.Substring(t.Strip.Length);
                }
                if (wheel && name.Contains(".dist-info/")) continue;
                // Directory entries are skipped; each file's directory is created just before it
                // is extracted.
                if (name == "" || name.EndsWith("/")) continue;
                string out_ = Path.GetFullPath(Path.Combine(dest, name.Replace('/', Path.DirectorySeparatorChar)));
                if (!out_.StartsWith(root, StringComparison.OrdinalIgnoreCase)) continue; // zip-slip guard
                Directory.CreateDirectory(Path.GetDirectoryName(out_));
                e.ExtractToFile(out_, true);
            }
        }
        // The stamp is written only after every entry has been extracted, and the archive is
        // deleted only after that. A rerun with a valid stamp never needs the archive.
        File.WriteAllText(stamp, t.Sha256);
        TryDelete(zip);
        progress(p1, T("Extraído: ") + t.Name);
    }

}

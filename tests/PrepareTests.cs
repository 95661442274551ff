/*
 * Runs the launcher's --prepare mode as a mono child process against a copy installed in a temp
 * folder, and also calls Builder.Build directly. Install copies launcher.exe next to a
 * launcher.ini with lang=en, then runs the setup script with the install and data folders. The
 * tests check the progress lines on stdout, the exit code for each failure, and that a second run
 * skips a finished build.
 */
using System;
using System.IO;
using Xunit;

// launcher.exe --prepare rodando como processo, e Builder.Build chamado direto, com os stand-ins
// de stubs/ instalados ao lado
public class PrepareTests
{
    static string Install(string tmp)
    {
        string inst = Path.Combine(tmp, "inst"), bin = AppDomain.CurrentDomain.BaseDirectory, o, e;
        Directory.CreateDirectory(inst);
        File.Copy(Path.Combine(bin, "launcher.exe"), Path.Combine(inst, "launcher.exe"));
        File.WriteAllText(Path.Combine(inst, "launcher.ini"), "lang=en\n");
        // Both paths are quoted so temp paths containing spaces reach the script intact. A
        // non-zero exit fails the test before any prepare run.
        Assert.Equal(0, Util.Run(Path.Combine(Util.Stubs(), "setup"), "\"" + inst + "\" \"" + Path.Combine(tmp, "data") + "\"", out o, out e));
        return inst;
    }

    /// <summary>
    /// Calling through env sets MONO_IOMAP for this child only. The raw args string is appended
    /// after --prepare.
    /// </summary>
    static int Prepare(string inst, string args, out string stdout, out string stderr)
    {
        // MONO_IOMAP=all, como no README: a barra invertida separa pastas, como no Windows
        return Util.Run("env", "MONO_IOMAP=all mono \"" + Path.Combine(inst, "launcher.exe") + "\" --prepare " + args, out stdout, out stderr);
    }

    [Fact]
    public void PrepareBuildsTheGameFromAnIpaThenSkipsIt()
    {
        string tmp = Util.Temp(), inst = Install(tmp), data = Path.Combine(tmp, "data"), ipa = Path.Combine(tmp, "game.ipa"), o, e;
        Util.Zip(ipa, "Payload/Xenowerk.app/Info.plist", "<plist/>", "Payload/Xenowerk.app/Xenowerk", Util.MachO());

        // The assertion message carries stdout and stderr, so a wrong exit code shows the
        // launcher's own output.
        Assert.True(0 == Prepare(inst, "--game \"" + ipa + "\" --data \"" + data + "\"", out o, out e), o + e);
        // Each step prints "progress <fraction> <text>". The run must start at 0, pass 0.45 and
        // end at 1 with the English text, because launcher.ini set lang=en.
        string[] lines = o.Trim().Split('\n');
        Assert.StartsWith("progress 0 ", lines[0]);
        Assert.Contains(lines, l => l.StartsWith("progress 0.45 "));
        Assert.Equal("progress 1 Game ready", lines[lines.Length - 1]);
        Assert.True(File.Exists(Path.Combine(inst, "xenowerk.exe")));
        Assert.True(File.Exists(Path.Combine(inst, "xenowerk.build")));

        // The second run uses the --data=value form with no --game. With xenowerk.build present,
        // its only output must be the already-built line.
        Assert.Equal(0, Prepare(inst, "--data=\"" + data + "\"", out o, out e));
        Assert.Equal("progress 1 Game already built", o.Trim());
    }

    [Fact]
    public void PrepareFailsWithTheBuildErrorCode()
    {
        string tmp = Util.Temp(), inst = Install(tmp), data = Path.Combine(tmp, "data"), app = Path.Combine(tmp, "X.app"), o, e;
        Directory.CreateDirectory(app);
        string bin = Path.Combine(app, "Xenowerk");
        // FAT com um só slice x86 (cputype 7), sem ARM
        File.WriteAllBytes(bin, new byte[] { 0xCA, 0xFE, 0xBA, 0xBE, 0, 0, 0, 1, 0, 0, 0, 7, 0, 0, 0, 3, 0, 0, 0, 28, 0, 0, 0, 4, 0, 0, 0, 0, 1, 2, 3, 4 });
        // Both bad binaries must give exit code 3, each with its own reason on stderr. Neither run
        // may leave data/game or xenowerk.exe behind.
        Assert.Equal(3, Prepare(inst, "--game \"" + app + "\" --data \"" + data + "\"", out o, out e));
        Assert.Contains("no armv7", e);
        File.WriteAllText(bin, "#!/bin/sh\n");
        Assert.Equal(3, Prepare(inst, "--game \"" + app + "\" --data \"" + data + "\"", out o, out e));
        Assert.Contains("Mach-O", e);
        Assert.False(Directory.Exists(Path.Combine(data, "game")));
        Assert.False(File.Exists(Path.Combine(inst, "xenowerk.exe")));

        // um .app chamado "..\keep.app" apontaria para data\keep.app, fora de game: recusado, nada apagado
        string ipa = Path.Combine(tmp, "up.ipa"), kept = Util.Write(Path.Combine(data, "keep.app", "mine.txt"), "kept");
        Util.Zip(ipa, "Payload/..\\keep.app/Info.plist", "<plist/>", "Payload/..\\keep.app/Xenowerk", Util.MachO());
        Assert.Equal(3, Prepare(inst, "--game \"" + ipa + "\" --data \"" + data + "\"", out o, out e));
        // The refused entry must not cause anything under data to be deleted, so mine.txt still
        // exists.
        Assert.True(File.Exists(kept));

        // Deleting recomp from the install must give exit code 25. Passing a data folder that was
        // never created, with no --game, must give exit code 2.
        Directory.Delete(Path.Combine(inst, "recomp"), true);
        Assert.Equal(25, Prepare(inst, "--game \"" + app + "\" --data \"" + data + "\"", out o, out e));
        Assert.Equal(2, Prepare(inst, "--data \"" + Path.Combine(tmp, "empty") + "\"", out o, out e));
    }

    [Fact]
    public void CancelDuringTheLifterIsACancelNotALiftFailure()
    {
        string tmp = Util.Temp(), inst = Install(tmp), data = Path.Combine(tmp, "data"), app = Path.Combine(tmp, "X.app");
        Directory.CreateDirectory(app);
        File.WriteAllBytes(Path.Combine(app, "Xenowerk"), Util.MachO());
        string lifter = Path.Combine(inst, "recomp", "lifter", "lift_t2.py");
        // The replacement lifter prints one progress line and then sleeps 20 seconds, so only a
        // cancel can end it early.
        File.WriteAllText(lifter, "import time\nprint('lifted 1 / 2', flush=True)\ntime.sleep(20)\n");
        bool lifting = false;
        var t = DateTime.Now;
        // Progress sets lifting once a fraction above 0.30 arrives, and the cancel check returns
        // that flag, so cancellation starts only after the lifter has reported. Build must then
        // throw code 26 well before the sleep ends and write no stamp.
        BuildError err = Assert.Throws<BuildError>(() => Builder.Build(inst, data, app, (f, s) => lifting |= f > 0.30, () => lifting));
        Assert.Equal(26, err.Code);
        Assert.True(DateTime.Now - t < TimeSpan.FromSeconds(15));
        Assert.False(File.Exists(Path.Combine(inst, "xenowerk.build")));

        // A lifter that exits with status 1 and is never cancelled must give code 22. This keeps a
        // lift failure distinct from the cancel above.
        File.WriteAllText(lifter, "import sys\nprint('lifted 1 / 2', flush=True)\nsys.exit(1)\n");
        err = Assert.Throws<BuildError>(() => Builder.Build(inst, data, app, (f, s) => { }, () => false));
        Assert.Equal(22, err.Code);
    }
}

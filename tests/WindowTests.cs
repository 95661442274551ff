/*
 * Drives the launcher window through the Window helper, one test per feature. Each test builds a
 * Window from launcher.ini text plus an optional setup action, reads controls by field name with
 * Get, presses buttons by caption with Click, and supplies handlers with Answer for the dialogs a
 * click opens. Results are checked through the saved ini, files under Window.At, and the output of
 * scripts placed on PATH or next to the launcher. Captions pass through T, so they match the
 * current I18n.Lang.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Um teste por tarefa da janela, pelo Launcher como o programa o monta.
public class WindowTests
{
    /// <summary>
    /// Button captions are written in the source language and translated here, so they match the
    /// window's current language.
    /// </summary>
    static string T(string pt) { return I18n.T(pt); }

    [Fact]
    public void StartReadsLauncherIniIntoTheControls()
    {
        // The ini repeats fullscreen and contains a line without '='. The checks expect the later
        // fullscreen=1 to win and the bad line to be ignored, and glang=de to select index 5.
        using (var w = new Window("fullscreen=0\nthis line has no equals sign\nfullscreen=1\naspect=3\nbind_UP=Q\nbtn_FIRE=LT\nglang=de\n"))
        {
            var tabs = w.Form.Controls.OfType<TabControl>().Single();
            Assert.Equal(new[] { T("Jogo"), T("Avançado"), T("Controles") }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
            Assert.True(w.Get<CheckBox>("ckFull").Checked);
            Assert.Equal(3, w.Get<ComboBox>("cbAspect").SelectedIndex);
            // The ini keys show the layout: txKey[0,0] is UP's first slot, and cbBtn[4] is FIRE.
            // Key boxes keep the binding name in Tag.
            Assert.Equal("Q", w.Get<TextBox[,]>("txKey")[0, 0].Tag);
            Assert.Equal("LT", w.Get<ComboBox[]>("cbBtn")[4].SelectedItem);
            Assert.Equal(5, w.Get<ComboBox>("cbGLang").SelectedIndex);
        }
    }

    [Fact]
    public void ProfilesAreSaveSubfoldersAndNewOnesAreChecked()
    {
        // The profile list must show alice, so the setup action has to create her save folder
        // before the form reads the folders.
        using (var w = new Window("profile=alice\n", () => Directory.CreateDirectory(Window.At("save", "alice"))))
        {
            ComboBox cb = w.Get<ComboBox>("cbProf");
            Assert.Equal(new[] { "(padrão)", "alice" }, cb.Items.Cast<string>());
            // SaveDir(CurProfile()) maps a named profile to save/<name> and the "(padrão)" entry
            // to save itself.
            Assert.Equal(Window.At("save", "alice"), Util.Call(w.Form, "SaveDir", Util.Call(w.Form, "CurProfile")));
            cb.Text = "(padrão)";
            Assert.Equal(Window.At("save"), Util.Call(w.Form, "SaveDir", Util.Call(w.Form, "CurProfile")));

            // Each of these names must be turned down: the dialog still opens with its caption,
            // and after the loop alice is still the only folder under save.
            foreach (string bad in new[] { " ", "(padrão)", "ããããããã" })
            {
                string caption = null;
                Window.Answer(Name(bad), f => { caption = f.Text; f.DialogResult = DialogResult.OK; });
                w.Click(T("Novo perfil..."));
                Assert.Equal(T("Novo perfil"), caption);
            }
            Assert.Single(Directory.GetDirectories(Window.At("save")));

            // A valid name must create save/bob, add it to the list and select it.
            Window.Answer(Name("bob"));
            w.Click(T("Novo perfil..."));
            Assert.True(Directory.Exists(Window.At("save", "bob")));
            Assert.Equal("bob", cb.Text);
            Assert.Contains("bob", cb.Items.Cast<string>());
        }
    }

    /// <summary>
    /// Returns a dialog handler that types n into the form's only TextBox and closes it with OK.
    /// </summary>
    static Action<Form> Name(string n)
    {
        return f => { f.Controls.OfType<TextBox>().Single().Text = n; f.DialogResult = DialogResult.OK; };
    }

    [Fact]
    public void OpenSaveFolderCreatesItAndStartsExplorer()
    {
        string bin = Util.Temp(), seen = Path.Combine(bin, "seen");
        // A shell script named explorer.exe is placed first on PATH and writes its first argument
        // to seen. This shows which folder the window asked to open. PATH is restored in the
        // finally block.
        Util.Write(Path.Combine(bin, "explorer.exe"), "#!/bin/sh\necho \"$1\" > " + seen + "\n");
        string path = Environment.GetEnvironmentVariable("PATH");
        Util.Run("chmod", "+x " + Path.Combine(bin, "explorer.exe"), out _, out _);
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            using (var w = new Window("profile=carol\n"))
            {
                w.Click(T("Abrir pasta do save"));
                Assert.True(Directory.Exists(Window.At("save", "carol")));
                Assert.Equal(Window.At("save", "carol"), WaitFor(seen).Trim());
            }
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
    }

    static string WaitFor(string file)
    {
        // Polls up to 100 times at 100 ms each, about 10 seconds. If the file never appears,
        // ReadAllText throws.
        for (int i = 0; i < 100 && !File.Exists(file); i++) Thread.Sleep(100);
        return File.ReadAllText(file);
    }

    [Fact]
    public void BackupCopiesTheProfileWithoutTmpFiles()
    {
        using (var w = new Window("profile=dan\n", () => Directory.CreateDirectory(Window.At("save", "dan"))))
        {
            // With an empty profile folder, backup must only report that there is nothing to save,
            // and must not create save_backups.
            w.Click(T("Fazer backup"));
            Assert.Equal(T("Nada para salvar: o perfil ainda não tem arquivos."), w.Get<Label>("lbSt").Text);
            Assert.False(Directory.Exists(Window.At("save_backups")));

            Util.Write(Window.At("save", "dan", "slot1.sav"), "one");
            Util.Write(Window.At("save", "dan", "slot1.tmp"), "partial");
            Util.Write(Window.At("save", "dan", "extra", "opts.sav"), "opts");
            Util.Write(Window.At("save", "dan", "extra", "x.tmp"), "partial");
            w.Click(T("Fazer backup"));
            string bak = Directory.GetDirectories(Window.At("save_backups")).Single();
            // The backup folder is named profile_8digits_6digits. Subfolders are copied and .tmp
            // files are left out at every depth. Relative paths use '/', and ordinal sorting keeps
            // the expected order fixed.
            Assert.Matches(@"^dan_\d{8}_\d{6}$", Path.GetFileName(bak));
            Assert.Equal(new[] { "extra/opts.sav", "slot1.sav" }, Directory.GetFiles(bak, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(bak.Length + 1)).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Equal(T("Backup criado: ") + Path.GetFileName(bak), w.Get<Label>("lbSt").Text);
        }
    }

    [Fact]
    public void RestoreReplacesTheTopLevelSaveFiles()
    {
        using (var w = new Window("profile=eve\n", () =>
        {
            Util.Write(Window.At("save", "eve", "old.sav"), "old");
            Util.Write(Window.At("save", "eve", "keep", "k.sav"), "kept");
            Util.Write(Window.At("save_backups", "eve_1", "new.sav"), "new");
        }))
        {
            // Two answers are given: the folder to pick, which is eve_1, and a Yes reply.
            Window.Answer(Window.PickFolder(Window.At("save_backups", "eve_1")), Window.Reply(DialogResult.Yes));
            w.Click(T("Restaurar backup..."));
            // Restore must delete the old top-level file and copy the backup's file, while the
            // keep subfolder stays untouched.
            Assert.False(File.Exists(Window.At("save", "eve", "old.sav")));
            Assert.Equal("new", File.ReadAllText(Window.At("save", "eve", "new.sav")));
            Assert.True(File.Exists(Window.At("save", "eve", "keep", "k.sav")));
            Assert.Equal(T("Restaurado de: ") + "eve_1", w.Get<Label>("lbSt").Text);
        }
    }

    [Fact]
    public void ClosingWritesEveryOptionBindingAndButton()
    {
        using (var w = new Window("bind_FIRE2=R\n"))
        {
            w.Get<CheckBox>("ckFull").Checked = true;
            // Each index maps to a saved value: cbFps 7 is saved as fps=0, cbFilter 1 as
            // filter=nearest, cbGLang 2 as glang=pt, and cbBtn[4] index 0 as btn_FIRE=A.
            w.Get<ComboBox>("cbFps").SelectedIndex = 7;
            w.Get<ComboBox>("cbFilter").SelectedIndex = 1;
            w.Get<TrackBar>("tbDead").Value = 25;
            w.Get<ComboBox>("cbGLang").SelectedIndex = 2;
            w.Get<ComboBox[]>("cbBtn")[4].SelectedIndex = 0;
            w.Form.Close();
            // Closing the form writes the settings, which w.Ini returns. Lines are split on both
            // newline characters and empty entries are dropped.
            string[] ini = w.Ini.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string l in new[] { "fullscreen=1", "fps=0", "filter=nearest", "padDead=25", "glang=pt", "profile=",
                "scale=2", "winres=0", "winpct=70", "aspect=0", "upd=0", "audio=1", "vsync=1", "pad=1", "kbm=1", "prof=0",
                "showname=1", "winw=1280", "winh=720", "skipver=", "lang=" + I18n.Codes[I18n.Lang],
                "bind_FIRE=MOUSE1", "bind_FIRE2=R", "bind_UP2=NONE", "bind_PREV=WHEELUP", "btn_FIRE=A", "btn_CAM=RS" })
                Assert.Contains(l, ini);
            // Exactly one app= line is expected and 59 lines in total, so adding or removing any
            // option, binding or button changes this count.
            Assert.Single(ini, l => l.StartsWith("app="));
            Assert.Equal(59, ini.Length);
        }
    }

    [Fact]
    public void AspectAndScaleSetTheInternalRenderSize()
    {
        // winres=8 selects the custom size, which enables nudW and disables tbPct. Choosing cbRes
        // index 0 reverses both.
        using (var w = new Window("winres=8\n"))
        {
            Label info = w.Get<Label>("lbInfo");
            Assert.True(w.Get<NumericUpDown>("nudW").Enabled);
            Assert.False(w.Get<TrackBar>("tbPct").Enabled);
            w.Get<ComboBox>("cbAspect").SelectedIndex = 0;
            w.Get<ComboBox>("cbScale").SelectedIndex = 1;
            // 2048 x 1152 is twice 1024 x 576, and 3072 x 2304 is four times 768 x 576. This
            // matches XW_W=1024 and XW_W=768, which the play checks expect for aspects 0 and 1.
            Assert.EndsWith("2048 x 1152 px", info.Text);
            w.Get<ComboBox>("cbAspect").SelectedIndex = 1;
            w.Get<ComboBox>("cbScale").SelectedIndex = 3;
            Assert.EndsWith("3072 x 2304 px", info.Text);
            w.Get<ComboBox>("cbRes").SelectedIndex = 0;
            Assert.False(w.Get<NumericUpDown>("nudW").Enabled);
            Assert.True(w.Get<TrackBar>("tbPct").Enabled);
        }
    }

    [Fact]
    public void KeyBoxesTakeKeysMouseButtonsAndTheWheel()
    {
        using (var w = new Window("padDead=80\n"))
        {
            TextBox up = w.Get<TextBox[,]>("txKey")[0, 0], up2 = w.Get<TextBox[,]>("txKey")[0, 1];
            // padDead=80 is loaded as 50. The label shows the value with a percent sign, and play
            // later sends it divided by 100, for example 18 as 0.18.
            Assert.Equal(50, w.Get<TrackBar>("tbDead").Value);
            Assert.Equal("50%", w.Get<Label>("lbDead").Text);

            // The protected input handlers are invoked through reflection, with the TextBox itself
            // as the target.
            Util.Call(up, "OnKeyDown", new KeyEventArgs(Keys.F5));
            Assert.Equal("F5", up.Tag);
            Util.Call(up, "OnKeyDown", new KeyEventArgs(Keys.F13)); // sem nome: fica a anterior
            Assert.Equal("F5", up.Tag);
            // Delete clears the binding to NONE and shows "-".
            Util.Call(up, "OnKeyDown", new KeyEventArgs(Keys.Delete));
            Assert.Equal("NONE", up.Tag);
            Assert.Equal("-", up.Text);
            Util.Call(up, "OnMouseDown", new MouseEventArgs(MouseButtons.Middle, 1, 0, 0, 0));
            Assert.Equal("MOUSE3", up.Tag);
            // A delta of 120 is one notch upward and gives WHEELUP. A double click binds MOUSE1.
            Util.Call(up2, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            Assert.Equal("WHEELUP", up2.Tag);
            Assert.Equal("Scroll ▲", up2.Text);
            Util.Call(up2, "OnDoubleClick", EventArgs.Empty);
            Assert.Equal("MOUSE1", up2.Tag);
            w.Get<ComboBox[]>("cbBtn")[4].SelectedIndex = 0;

            // Default overwrites the edits above: UP goes back to W, UP2 to NONE and FIRE's button
            // to RT.
            w.Click(T("Padrão"));
            Assert.Equal("W", up.Tag);
            Assert.Equal("NONE", up2.Tag);
            Assert.Equal("RT", w.Get<ComboBox[]>("cbBtn")[4].SelectedItem);
        }
    }

    [Fact]
    public void FolderButtonSetsTheGamePath()
    {
        string app = Path.Combine(Util.Temp(), "Xenowerk.app");
        Directory.CreateDirectory(app);
        using (var w = new Window(""))
        {
            Window.Answer(Window.PickFolder(app));
            w.Click(T("Pasta..."));
            // The chosen .app folder is shown in lbApp exactly as it was picked.
            Assert.Equal(app, w.Get<Label>("lbApp").Text);
        }
    }

    [Fact]
    public void PlayStartsTheBuiltGameWithTheSettings()
    {
        string app = Path.Combine(Util.Temp(), "Xenowerk.app");
        Directory.CreateDirectory(app);
        File.WriteAllBytes(Path.Combine(app, "Xenowerk"), Util.MachO());
        // Entries starting with '!' must be absent. winres=0 sends XW_WINPCT and no size, and
        // without a profile neither XW_PROFILE nor XW_PLAYER is sent.
        Check("winres=0\nwinpct=55\nglang=fr\n", app, "XW_WINPCT=55", "XW_LANG=fr", "!XW_WINW", "!XW_PROFILE", "!XW_PLAYER");
        // winres=4 gives 1920 x 1080, padDead 18 becomes 0.18 and audio=0 becomes XW_NOAUDIO=1.
        // The defaults appear as XW_BTN_FIRE=RT, XW_W=1024, XW_SCALE=2 and XW_FPS=60.
        Check("winres=4\nprofile=ana\npadDead=18\naudio=0\nbind_FIRE=SPACE\n", app,
            "XW_WINW=1920", "XW_WINH=1080", "XW_PROFILE=ana", "XW_PLAYER=ana", "XW_PADDEAD=0.18", "XW_NOAUDIO=1",
            "XW_BIND_FIRE=SPACE", "XW_BTN_FIRE=RT", "XW_W=1024", "XW_SCALE=2", "XW_FPS=60", "!XW_WINPCT", "!XW_LANG");
        // With showname=0 the profile is still sent but XW_PLAYER is not. aspect=1 gives XW_W=768.
        Check("winres=8\nwinw=1000\nwinh=700\nprofile=ana\nshowname=0\naspect=1\nscale=3\n", app,
            "XW_WINW=1000", "XW_WINH=700", "XW_PROFILE=ana", "!XW_PLAYER", "XW_W=768", "XW_SCALE=3");

        // Here app= names the folder that contains the .app rather than the .app itself. Play must
        // show a dialog with the expected caption, start nothing, which is checked by the absence
        // of play.out after 300 ms, and keep the window open.
        using (var w = new Window("app=" + Path.GetDirectoryName(app) + "\n", () => Built(app)))
        {
            string caption = null;
            Window.Answer(f => { caption = f.Text; f.DialogResult = DialogResult.OK; });
            w.Click(T("JOGAR"));
            Assert.Equal("Xenowerk", caption);
            Thread.Sleep(300);
            Assert.False(File.Exists(Window.At("play.out")));
            Assert.False(w.Form.IsDisposed);
        }
    }

    // um jogo já preparado: recomp, o carimbo e um xenowerk.exe que anota o que recebeu
    static void Built(string app)
    {
        Util.Write(Window.At("recomp", "runtime", "main.c"), "int main(void){return 0;}");
        // The stamp is computed over the same folder and app, so the stored value matches what
        // Builder.Stamp returns for this setup.
        File.WriteAllText(Window.At("xenowerk.build"), Builder.Stamp(Window.Dir, app));
        // The script writes to play.tmp and then renames it, so WaitFor never reads a half-written
        // play.out. Its first line is the first argument, followed by the XW_ variables.
        Util.Write(Window.At("xenowerk.exe"), "#!/bin/sh\n{ echo \"$1\"; env | grep '^XW_'; } > play.tmp && mv play.tmp play.out\n");
        Util.Run("chmod", "+x " + Window.At("xenowerk.exe"), out _, out _);
    }

    static void Check(string ini, string app, params string[] expect)
    {
        using (var w = new Window(ini + "app=" + app + "\n", () => Built(app)))
        {
            w.Click(T("JOGAR"));
            string[] got = WaitFor(Window.At("play.out")).Split('\n');
            Assert.Equal(app, got[0]);
            foreach (string e in expect)
                if (e[0] == '!') Assert.DoesNotContain(got, l => l.StartsWith(e.Substring(1) + "="));
                else Assert.Contains(e, got);
            // After a successful start, the window must be closed or hidden.
            Assert.True(w.Form.IsDisposed || !w.Form.Visible);
        }
    }
}

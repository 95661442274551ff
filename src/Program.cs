/*
 * Runs a Windows Forms launcher that keeps its settings in a key=value file beside the executable,
 * lets the user pick or import the game bundle from an .ipa archive, and prepares that bundle
 * through Builder. It then starts the game executable with every setting passed as an XW_*
 * environment variable. With --prepare it runs without a window instead: it finds or extracts the
 * bundle, calls Builder.Build, and writes "progress p t" lines to standard output, with a
 * BuildError code or 27 as the exit code. In window mode the constructor loads cfg first and then
 * builds three tabs whose controls take their start values from cfg through Get and GetInt.
 * SaveCfg writes the values back, and both ImportIpa and Play go through BuildGame, which runs the
 * build on a worker thread behind a modal progress dialog. Save profiles are subfolders of save\,
 * and the default profile is the save root itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

/// <summary>
/// Launcher do Xenowerk: escolhe a pasta do jogo e abre xenowerk.exe com a config pronta.
/// </summary>
class Launcher : Form
{
    /// <summary>
    /// Shown in the profile box for the save root. CurProfile maps it back to an empty name, and
    /// NewProfile rejects it as a profile name, so it never becomes a folder.
    /// </summary>
    const string Default = "(padrão)";

    // limite, em bytes UTF-8, do nome do perfil mostrado no menu do jogo
    const int MaxName = 13;
    /// <summary>
    /// Parsed with Version.TryParse and compared with the release tag after any leading v is
    /// stripped; e.g. tag "v0.4" becomes 0.4, which is greater than 0.3, so an update is offered.
    /// </summary>
    const string AppVersion = "0.3"; // usado para comparar com a última release do GitHub

    /// <summary>
    /// W is the internal render width, always paired with a fixed height of 576 (see
    /// UpdateAdvancedState and XW_H in Play); e.g. 1024 x 576 is 16:9 and 768 x 576 is 4:3.
    /// </summary>
    class Aspect { public string Name; public int W;
        public Aspect(string n, int w) { Name = n; W = w; } }
    /// <summary>
    /// The index of each entry is what the config stores as "aspect" and what Play uses to pick
    /// XW_W, so reordering entries changes the meaning of saved values.
    /// </summary>
    static readonly Aspect[] Aspects = {
        new Aspect(T("16:9 - nativo (recomendado)"), 1024),
        new Aspect(T("4:3 - iPad (corta as laterais)"), 768),
        new Aspect("16:10", 922),
        new Aspect("21:9 - ultrawide", 1344),
        new Aspect("32:9 - super ultrawide", 2048) };
    /// <summary>
    /// Index 0 is the automatic mode (a percentage of the screen, sent as XW_WINPCT) and the last
    /// index is the custom size from nudW/nudH. UpdateAdvancedState and Play recognise both by
    /// position only.
    /// </summary>
    static readonly string[] ResNames = {
        T("Automática (% da tela)"), "1280 x 720", "1366 x 768", "1600 x 900", "1920 x 1080",
        "2560 x 1440", "3440 x 1440", "3840 x 2160", T("Personalizada...") };
    // alinhado a ResNames; a entrada 0 (automática) e a última (personalizada) são nulas
    static readonly int[,] ResSizes = { {0,0}, {1280,720}, {1366,768}, {1600,900}, {1920,1080},
        {2560,1440}, {3440,1440}, {3840,2160}, {0,0} };

    /// <summary>
    /// dir is the launcher's own folder; the config file, saves, save backups and the imported game
    /// folder all live under it.
    /// </summary>
    string dir, cfgFile, saveRoot, bakRoot;
    /// <summary>
    /// Raw pairs read from launcher.ini. Values stay strings and are converted by Get and GetInt,
    /// each with a fallback default.
    /// </summary>
    Dictionary<string, string> cfg = new Dictionary<string, string>();
    CheckBox ckKbm;
    /// <summary>
    /// Second index 0 is the primary key and 1 the alternate one. Each box's Tag holds the internal
    /// key name, and that Tag, not the displayed Text, is what gets saved and sent to the game.
    /// </summary>
    TextBox[,] txKey;          // [ação, 0..1]
    /// <summary>
    /// Entries stay null for actions whose ActBtn is empty, so every loop over this array checks
    /// for null first.
    /// </summary>
    ComboBox[] cbBtn;          // mapeamento de botões (só onde o jogo suporta)
    /// <summary>
    /// ActId, ActLbl, ActKey and ActBtn are parallel arrays indexed by action, so their lengths
    /// must match. ActId also forms the bind_/btn_ config keys and the XW_BIND_/XW_BTN_ variable
    /// names.
    /// </summary>
    static readonly string[] ActId = {
        "UP", "DOWN", "LEFT", "RIGHT", "FIRE", "NEXT", "PREV", "RELOAD",
        "USE", "POWER", "BACK", "PAUSE", "CAM", "TOGGLE" };
    static readonly string[] ActLbl = { T("Mover para cima"), T("Mover para baixo"),
        T("Mover para a esquerda"), T("Mover para a direita"), T("Atirar / mirar (segurar)"),
        T("Próxima arma"), T("Arma anterior"), T("Recarregar"), T("Usar / interagir"),
        T("Poder especial"), T("Voltar / cancelar"), T("Pausa"), T("Resetar câmera"),
        T("Mouse: mira / menu (alternar)") };
    /// <summary>
    /// Default keys per action, [i,0] primary and [i,1] alternate. "NONE" means unbound and is
    /// displayed as "-".
    /// </summary>
    static readonly string[,] ActKey = {
        {"W","NONE"}, {"S","NONE"}, {"A","NONE"}, {"D","NONE"},
        {"MOUSE1","NONE"}, {"WHEELDOWN","E"}, {"WHEELUP","Q"}, {"R","NONE"},
        {"F","NONE"}, {"SPACE","NONE"}, {"C","NONE"}, {"P","ESC"}, {"V","NONE"}, {"TAB","NONE"} };
    /// <summary>
    /// An empty string means the action gets no button combo box and no XW_BTN_ variable.
    /// </summary>
    static readonly string[] ActBtn = { "","","","","RT","RB","LB","X","A","Y","B","START","RS","" };
    static readonly string[] BtnList = { "A", "B", "X", "Y", "LB", "RB", "LT", "RT",
        "START", "BACK", "LS", "RS" };
    ComboBox cbProf;
    CheckBox ckShowName;
    CheckBox ckFull, ckAudio, ckPad;
    Label lbSt;
    Label lbApp;
    ComboBox cbRes, cbAspect, cbScale, cbFilter;
    NumericUpDown nudW, nudH;
    TrackBar tbPct, tbDead;
    Label lbPct, lbDead, lbInfo;
    CheckBox ckVsync, ckProf;
    ComboBox cbFps, cbLang, cbGLang;
    /// <summary>
    /// Aligned with the cbGLang items: index 0 is automatic, whose empty code leaves XW_LANG unset,
    /// followed by the six language names in the same order.
    /// </summary>
    static readonly string[] GLangCode = { "", "en", "pt", "es", "fr", "de", "it" };
    CheckBox ckUpd;

    static string T(string pt) { return I18n.T(pt); }

    [STAThread]
    static int Main(string[] args)
    {
        // --prepare anywhere in the arguments selects the windowless path, and its return value
        // becomes the process exit code.
        if (Array.IndexOf(args, "--prepare") >= 0) return Prepare(args); // etapa headless
        Application.EnableVisualStyles();
        Application.Run(new Launcher());
        return 0;
    }

    // Modo sem janela: extrai e prepara o jogo, informando o progresso em linhas
    // "progress p t" na saída padrão; o código de saída indica o resultado.
    static int Prepare(string[] args)
    {
        string game = null, dataArg = null;
        for (int i = 0; i < args.Length; i++)
        {
            // Both the "--game path" and "--game=path" forms are accepted. Substring(7) skips the
            // seven characters of "--game=" or "--data=", and a later occurrence overrides an
            // earlier one.
            if (args[i] == "--game" && i + 1 < args.Length) game = args[++i];
            else if (args[i].StartsWith("--game=")) game = args[i].Substring(7);
            else if (args[i] == "--data" && i + 1 < args.Length) dataArg = args[++i];
            else if (args[i].StartsWith("--data=")) dataArg = args[i].Substring(7);
        }

        // saída em UTF-8 sem BOM
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true });
        // AutoFlush on both writers keeps progress lines and error text in order for a process
        // reading the two streams.
        Console.SetError(new StreamWriter(Console.OpenStandardError(), new UTF8Encoding(false)) { AutoFlush = true });

        string root = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        // The data folder comes from --data, then the RECOMPLAUNCHER_DATA variable, then the
        // launcher's own folder, and is then made absolute.
        if (string.IsNullOrEmpty(dataArg)) dataArg = Environment.GetEnvironmentVariable("RECOMPLAUNCHER_DATA");
        if (string.IsNullOrEmpty(dataArg)) dataArg = root;
        dataArg = Path.GetFullPath(dataArg);

        // The invariant culture keeps a dot as the decimal separator; e.g. 0.4567 is printed as
        // "progress 0.457" followed by the step text.
        Builder.Progress pr = delegate(double x, string t)
        { Console.WriteLine("progress " + x.ToString("0.###", CultureInfo.InvariantCulture) + " " + t); Console.Out.Flush(); };
        try
        {
            Directory.CreateDirectory(dataArg);
            string gameDir = Path.Combine(dataArg, "game");

            // 1) acha o .ipa
            string app = null;
            // The game is taken from an .ipa extracted into data\game, or from a given folder used
            // as is, or else from the first *.app folder already in data\game that contains the
            // main binary.
            if (!string.IsNullOrEmpty(game) && game.EndsWith(".ipa", StringComparison.OrdinalIgnoreCase))
            {
                pr(0.0, T("Extraindo o jogo do IPA"));
                // Extraction reports only a percentage in the text, while the overall fraction
                // stays at 0.
                app = ExtractIpa(game, gameDir, delegate(int p)
                {
                    pr(0.0, T("Extraindo o jogo do IPA") + " (" + p + "%)");
                });
            }
            else if (!string.IsNullOrEmpty(game) && Directory.Exists(game))
                app = Path.GetFullPath(game); // já é um .app extraído
            else if (Directory.Exists(gameDir))
                foreach (string d in Directory.GetDirectories(gameDir, "*.app"))
                    if (File.Exists(Path.Combine(d, "Xenowerk"))) { app = d; break; }
            // No source found gives exit code 2, the same code ExtractIpa uses for a file that is
            // not a valid archive.
            if (app == null) throw new BuildError(2, T("Escolha o .ipa do Xenowerk 2.0.7."));

            // 2) já traduzido e já compilado? então já está pronto
            if (Builder.IsBuilt(root, app)) { pr(1.0, T("Jogo já preparado")); return 0; }

            // The cancel callback always returns false, so the headless build cannot be cancelled.
            // Build reports its own steps through pr.
            Builder.Build(root, dataArg, app, pr, delegate { return false; });
            return 0;
        }
        catch (BuildError e)
        {
            // Standard output is flushed before the error is written, so the last progress line
            // comes before the message.
            Console.Out.Flush();
            Console.Error.WriteLine(e.Message);
            return e.Code;
        }
        catch (PathTooLongException e)
        {
            Console.Error.WriteLine(e.ToString());
            // Path-too-long and any other failure share exit code 27, with the full exception text
            // on standard error.
            return 27;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.ToString());
            Console.Error.WriteLine(T("A preparação falhou: ") + e.Message);
            return 27;
        }
    }

    /// <summary>
    /// Get falls back to d when the key is missing. GetInt also falls back when the stored value is
    /// not an integer; e.g. "winres=abc" gives 0.
    /// </summary>
    string Get(string k, string d) { string v; return cfg.TryGetValue(k, out v) ? v : d; }
    int GetInt(string k, int d) { int v; return int.TryParse(Get(k, d.ToString()), out v) ? v : d; }

    /// <summary>
    /// Each listed character becomes '_' and the result is trimmed; e.g. " a/b " becomes "a_b". The
    /// same cleaning is applied to new names and to the combo text, so a typed name maps to the
    /// same folder.
    /// </summary>
    static string Clean(string n)
    {
        // caracteres que o NTFS não aceita e operadores de comando quebram
        string bad = "\\/:*?\"<>|;";
        foreach (char c in bad) n = n.Replace(c, '_');
        return n.Trim();
    }

    /// <summary>
    /// An empty profile name means the save root itself, which is the default profile.
    /// </summary>
    string SaveDir(string p) { return string.IsNullOrEmpty(p) ? saveRoot : Path.Combine(saveRoot, p); }
    /// <summary>
    /// Reads the editable combo text, so a typed name that has no folder yet is still returned and
    /// used.
    /// </summary>
    string CurProfile()
    {
        string s = Clean(cbProf.Text);
        return s == Default ? "" : s;
    }

    static Label L(string t, int x, int y)
    { return new Label { Text = t, Location = new Point(x, y), AutoSize = true }; }

    /// <summary>
    /// Order matters here: cfg must be loaded before the Build methods run, because every control
    /// reads its start value from it, and UpdateAdvancedState runs last because it needs the
    /// controls from BuildAdvanced.
    /// </summary>
    Launcher()
    {
        dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        cfgFile = Path.Combine(dir, "launcher.ini");
        saveRoot = Path.Combine(dir, "save");
        bakRoot = Path.Combine(dir, "save_backups");
        if (File.Exists(cfgFile))
            foreach (string line in File.ReadAllLines(cfgFile))
            {
                // Splitting at the first '=' keeps any later '=' in the value. Lines without '='
                // or starting with it are ignored, and a repeated key keeps its last value.
                int eq = line.IndexOf('=');
                if (eq > 0) cfg[line.Substring(0, eq)] = line.Substring(eq + 1);
            }

        Text = T("Xenowerk - Launcher");
        ClientSize = new Size(440, 562);
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        Font = new Font("Segoe UI", 9f);

        TabControl tabs = new TabControl { Location = new Point(8, 8), Size = new Size(424, 464) };
        TabPage tabGame = new TabPage(T("Jogo")), tabAdv = new TabPage(T("Avançado")), tabCtl = new TabPage(T("Controles"));
        tabs.TabPages.Add(tabGame); tabs.TabPages.Add(tabAdv); tabs.TabPages.Add(tabCtl);
        Controls.Add(tabs);

        BuildJogo(tabGame);
        BuildAdvanced(tabAdv);
        BuildControls(tabCtl);

        // pasta do app (compartilhada entre os perfis)
        string defApp = Path.GetFullPath(Path.Combine(dir, @"..\..\..\Payload\Xenowerk.app"));
        // lbApp.Text is the current game bundle path. It is shown here, saved as "app", and read
        // by Play and ImportIpa; the default points to a Payload folder three levels above the
        // launcher.
        lbApp = new Label { Text = Get("app", defApp), Location = new Point(12, 484), Size = new Size(220, 18), AutoEllipsis = true };
        Button bBrowse = new Button { Text = T("Pasta..."), Location = new Point(354, 480), Width = 76 };
        Button bImport = new Button { Text = T("Importar IPA..."), Location = new Point(236, 480), Width = 114 };
        bImport.Click += delegate { ImportIpa(); };

        Button play = new Button { Text = T("JOGAR"), Location = new Point(10, 512), Size = new Size(420, 40),
            Font = new Font("Segoe UI", 12f, FontStyle.Bold) };
        Controls.Add(lbApp); Controls.Add(bBrowse); Controls.Add(bImport); Controls.Add(play);

        // Settings are saved on every close, including the close that follows Play and the restart
        // after a language change.
        FormClosing += delegate { SaveCfg(); };
        // The check starts on Shown so that the form handle exists when the worker later calls
        // BeginInvoke.
        Shown += delegate { if (ckUpd.Checked) CheckUpdate(); };
        bBrowse.Click += delegate
        {
            using (FolderBrowserDialog f = new FolderBrowserDialog { Description = T("Selecione a pasta Xenowerk.app") })
                if (f.ShowDialog() == DialogResult.OK) lbApp.Text = f.SelectedPath;
        };
        play.Click += delegate { Play(); };

        UpdateAdvancedState();
    }

    // consulta a última release no GitHub; se for mais nova e não estiver
    // marcada para ser pulada, oferece o download
    const string RepoSlug = "pribetor/XenoRecomp";

    void CheckUpdate()
    {
        // The network request runs on a thread-pool thread so the form stays responsive. Only the
        // final result returns to the UI thread.
        System.Threading.ThreadPool.QueueUserWorkItem(delegate
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls12; // o github exige TLS 1.2
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(
                    "https://api.github.com/repos/" + RepoSlug + "/releases/latest");
                req.UserAgent = "Xenowerk-Launcher"; // o github exige um user-agent
                req.Accept = "application/vnd.github+json";
                req.Timeout = 6000; req.ReadWriteTimeout = 6000;
                string json;
                using (WebResponse resp = req.GetResponse())
                using (StreamReader rd = new StreamReader(resp.GetResponseStream()))
                    json = rd.ReadToEnd();
                // The first tag_name and html_url values are pulled from the JSON text with
                // regular expressions, without a JSON parser.
                Match tag = new Regex("\"tag_name\"\\s*:\\s*\"([^\"]+)\"").Match(json);
                Match url = new Regex("\"html_url\"\\s*:\\s*\"([^\"]+)\"").Match(json);
                if (!tag.Success || !url.Success) return;
                Version tagv, cur;
                // Returns silently unless both versions parse and the tag is strictly newer; e.g.
                // a tag of "v0.3" equals the current version, so nothing is shown.
                if (!(Version.TryParse(tag.Groups[1].Value.TrimStart('v', 'V'), out tagv)
                    && Version.TryParse(AppVersion, out cur) && tagv > cur)) return;
                string link = url.Groups[1].Value;
                // Only links under github.com get through, since this link is later passed to
                // Process.Start.
                if (!link.StartsWith("https://github.com/", StringComparison.Ordinal)) return;
                // Compares the raw tag, including any leading v, which is the same string
                // ShowUpdate stores as skipver.
                if (Get("skipver", "") == tag.Groups[1].Value) return; // versão pulada pelo usuário
                BeginInvoke((MethodInvoker)delegate { ShowUpdate(tag.Groups[1].Value, link); });
            }
            catch { /* sem internet, firewall etc.: não atrapalha abrir o jogo */ }
        });
    }

    /// <summary>
    /// Modal notice. The skip choice is stored immediately, whichever button closed the dialog.
    /// </summary>
    void ShowUpdate(string tag, string link)
    {
        using (Form f = new Form
        {
            Text = T("Atualização disponível"), ClientSize = new Size(380, 150),
            StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false, MinimizeBox = false, Font = Font })
        {
            f.Controls.Add(new Label {
                Text = T("Nova versão do launcher disponível: ") + tag + Environment.NewLine + T("Sua versão: ") + "v" + AppVersion,
                Location = new Point(14, 14), Size = new Size(352, 40) });
            CheckBox skip = new CheckBox { Text = T("Não avisar novamente sobre esta versão"),
                Location = new Point(14, 62), AutoSize = true };
            f.Controls.Add(skip);
            Button bOpen = new Button { Text = T("Abrir página de download"), Location = new Point(14, 100), Width = 190, DialogResult = DialogResult.OK };
            f.Controls.Add(bOpen);
            Button bNo = new Button { Text = T("Mais tarde"), Location = new Point(212, 100), Width = 154, DialogResult = DialogResult.Cancel };
            f.Controls.Add(bNo);
            f.AcceptButton = bOpen; f.CancelButton = bNo;
            DialogResult r = f.ShowDialog(this);
            // SaveCfg writes every setting, so skipver survives even if the launcher later closes
            // without another save.
            if (skip.Checked) { cfg["skipver"] = tag; SaveCfg(); }
            if (r == DialogResult.OK)
                try { Process.Start(link); } catch { /* sem navegador configurado */ }
        }
    }

    /// <summary>
    /// Rebuilds the list from the folders under save\, with Default always first. sel sets the text
    /// even when no folder of that name exists.
    /// </summary>
    void RefreshProfiles(string sel)
    {
        cbProf.Items.Clear();
        cbProf.Items.Add(Default);
        if (Directory.Exists(saveRoot))
            foreach (string d in Directory.GetDirectories(saveRoot))
                cbProf.Items.Add(Path.GetFileName(d));
        cbProf.Text = string.IsNullOrEmpty(sel) ? Default : sel;
    }

    void NewProfile()
    {
        using (Form f = new Form
        {
            Text = T("Novo perfil"), ClientSize = new Size(320, 120),
            StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false, MinimizeBox = false, Font = Font })
        {
            f.Controls.Add(L(T("Nome do perfil (aparece no jogo):"), 12, 12));
            // MaxLength counts characters, but the game limit is in UTF-8 bytes, so the byte check
            // below is still needed.
            TextBox tx = new TextBox { Location = new Point(12, 36), Width = 296, MaxLength = MaxName };
            f.Controls.Add(tx);
            Button ok = new Button { Text = T("Criar"), Location = new Point(150, 78), Width = 76, DialogResult = DialogResult.OK };
            Button no = new Button { Text = T("Cancelar"), Location = new Point(232, 78), Width = 76, DialogResult = DialogResult.Cancel };
            f.Controls.Add(ok); f.Controls.Add(no);
            f.AcceptButton = ok; f.CancelButton = no;
            if (f.ShowDialog(this) != DialogResult.OK) return;
            string n = Clean(tx.Text);
            if (n.Length == 0 || n == Default)
            { MessageBox.Show(T("Informe um nome válido."), T("Novo perfil"), MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            // Accented letters take two bytes; e.g. seven copies of "á" are 7 characters but 14
            // bytes, so that name is rejected.
            if (Encoding.UTF8.GetByteCount(n) > MaxName)
            { MessageBox.Show(T("O nome é longo demais para aparecer no jogo (máximo ") + MaxName + T(" caracteres)."), T("Novo perfil"),
                  MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            // Creating the folder is what makes the profile exist. RefreshProfiles then lists it
            // and selects it.
            Directory.CreateDirectory(SaveDir(n));
            RefreshProfiles(n);
            lbSt.Text = T("Perfil criado: ") + n;
            ckShowName.Checked = true;
        }
    }

    void BuildJogo(TabPage t)
    {
        // perfil
        GroupBox gp = new GroupBox { Text = T("Perfil"), Bounds = new Rectangle(8, 8, 396, 150) };
        t.Controls.Add(gp);
        gp.Controls.Add(L(T("Perfil:"), 12, 28));
        cbProf = new ComboBox { Location = new Point(62, 24), Width = 200, DropDownStyle = ComboBoxStyle.DropDown };
        gp.Controls.Add(cbProf);
        // Restores the last used profile. The text is set even if that folder has since been
        // removed.
        RefreshProfiles(Get("profile", ""));
        Button bNew = new Button { Text = T("Novo perfil..."), Location = new Point(272, 23), Width = 110 };
        gp.Controls.Add(bNew);
        ckShowName = new CheckBox { Text = T("Mostrar o nome do perfil no jogo"), Location = new Point(14, 58), AutoSize = true,
            Checked = Get("showname", "1") == "1" };
        gp.Controls.Add(ckShowName);
        gp.Controls.Add(new Label { Text = T("O nome substitui \"Jogador\" no menu (até ") + MaxName + T(" caracteres).\nCada perfil tem o seu próprio save."),
            Location = new Point(14, 84), Size = new Size(370, 36), ForeColor = Color.DimGray });
        Button bOpen = new Button { Text = T("Abrir pasta do save"), Location = new Point(232, 114), Width = 150 };
        gp.Controls.Add(bOpen);

        // backup
        GroupBox gb = new GroupBox { Text = T("Backup do save"), Bounds = new Rectangle(8, 164, 396, 84) };
        t.Controls.Add(gb);
        Button bSave = new Button { Text = T("Fazer backup"), Location = new Point(12, 24), Width = 180 };
        Button bRestore = new Button { Text = T("Restaurar backup..."), Location = new Point(200, 24), Width = 182 };
        lbSt = new Label { Location = new Point(12, 58), AutoSize = true, ForeColor = Color.DimGray };
        gb.Controls.Add(bSave); gb.Controls.Add(bRestore); gb.Controls.Add(lbSt);

        GroupBox go = new GroupBox { Text = T("Opções"), Bounds = new Rectangle(8, 254, 396, 84) };
        t.Controls.Add(go);
        ckFull = new CheckBox { Text = T("Tela cheia (F11 alterna)"), Location = new Point(14, 24), AutoSize = true,
            Checked = Get("fullscreen", "0") == "1" };
        ckAudio = new CheckBox { Text = T("Áudio"), Location = new Point(220, 24), AutoSize = true,
            Checked = Get("audio", "1") == "1" };
        ckUpd = new CheckBox { Text = T("Verificar atualizações ao abrir"), Location = new Point(14, 54), AutoSize = true,
            Checked = Get("upd", "1") == "1" };
        go.Controls.Add(ckFull); go.Controls.Add(ckAudio); go.Controls.Add(ckUpd);

        GroupBox gi = new GroupBox { Text = T("Idiomas"), Bounds = new Rectangle(8, 344, 396, 88) };
        t.Controls.Add(gi);
        gi.Controls.Add(L(T("Idioma do launcher:"), 12, 26));
        cbLang = new ComboBox { Location = new Point(190, 22), Width = 190, DropDownStyle = ComboBoxStyle.DropDownList };
        cbLang.Items.AddRange(I18n.Names);
        // SelectedIndex indexes I18n.Names, and SaveCfg writes I18n.Codes at the same index. The
        // language only applies at startup, so a change saves the config, starts a new launcher
        // and closes this one.
        cbLang.SelectedIndex = I18n.Lang;
        cbLang.SelectionChangeCommitted += delegate // troca e reabre
        {
            SaveCfg();
            Process.Start(Application.ExecutablePath);
            Close();
        };
        gi.Controls.Add(cbLang);
        gi.Controls.Add(L(T("Idioma do jogo:"), 12, 56));
        cbGLang = new ComboBox { Location = new Point(190, 52), Width = 190, DropDownStyle = ComboBoxStyle.DropDownList };
        cbGLang.Items.Add(T("Automático"));
        cbGLang.Items.AddRange(new object[] { "English", "Português", "Español", "Français", "Deutsch", "Italiano" });
        // A missing or unknown glang value selects automatic.
        int gli = Array.IndexOf(GLangCode, Get("glang", ""));
        cbGLang.SelectedIndex = gli < 0 ? 0 : gli;
        gi.Controls.Add(cbGLang);

        bNew.Click += delegate { NewProfile(); };
        // The folder is created before Explorer opens it, and the path is quoted for names with
        // spaces.
        bOpen.Click += delegate { string d = SaveDir(CurProfile()); Directory.CreateDirectory(d); Process.Start("explorer.exe", "\"" + d + "\""); };
        bSave.Click += delegate { Backup(); };
        bRestore.Click += delegate { Restore(); };
    }

    void BuildControls(TabPage t)
    {
        GroupBox gp = new GroupBox { Text = T("Controle (gamepad)"), Bounds = new Rectangle(8, 6, 396, 76) };
        t.Controls.Add(gp);
        ckPad = new CheckBox { Text = T("Ativar suporte (XInput / DirectInput)"), Location = new Point(14, 24), AutoSize = true,
            Checked = Get("pad", "1") == "1" };
        gp.Controls.Add(ckPad);
        gp.Controls.Add(L(T("Zona morta:"), 14, 52));
        // Dead zone from 0 to 50 percent. The saved value is clamped into that range and defaults
        // to 18.
        tbDead = new TrackBar { Location = new Point(130, 42), Width = 190, Minimum = 0, Maximum = 50, TickFrequency = 10,
            Value = Math.Max(0, Math.Min(50, GetInt("padDead", 18))) };
        lbDead = new Label { Location = new Point(326, 52), AutoSize = true };
        tbDead.ValueChanged += delegate { lbDead.Text = tbDead.Value + "%"; };
        lbDead.Text = tbDead.Value + "%";
        gp.Controls.Add(tbDead); gp.Controls.Add(lbDead);

        GroupBox gk = new GroupBox { Text = T("Teclado e mouse (emulam um controle)"), Bounds = new Rectangle(8, 86, 396, 296) };
        t.Controls.Add(gk);
        ckKbm = new CheckBox { Text = T("Ativar teclado e mouse"), Location = new Point(14, 22), AutoSize = true,
            Checked = Get("kbm", "1") == "1" };
        gk.Controls.Add(ckKbm);

        Panel pn = new Panel { Location = new Point(6, 46), Size = new Size(384, 212), AutoScroll = true, BorderStyle = BorderStyle.FixedSingle };
        gk.Controls.Add(pn);
        pn.Controls.Add(new Label { Text = T("Ação"), Location = new Point(4, 4), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
        pn.Controls.Add(new Label { Text = T("Tecla 1"), Location = new Point(150, 4), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
        pn.Controls.Add(new Label { Text = T("Tecla 2"), Location = new Point(220, 4), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
        pn.Controls.Add(new Label { Text = T("Botão"), Location = new Point(292, 4), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
        // Both arrays are sized from ActId, so adding an action needs entries in all four parallel
        // arrays.
        txKey = new TextBox[ActId.Length, 2];
        cbBtn = new ComboBox[ActId.Length];
        for (int i = 0; i < ActId.Length; i++)
        {
            // Rows are 26 px apart; with 14 actions the last row sits at y = 362, beyond the 212
            // px panel, which is why it scrolls.
            int y = 24 + i * 26;
            pn.Controls.Add(new Label { Text = ActLbl[i], Location = new Point(4, y + 3), Size = new Size(144, 18) });
            for (int k = 0; k < 2; k++)
            {
                TextBox tx = new TextBox { Location = new Point(150 + k * 70, y), Width = 66, ReadOnly = true,
                    TextAlign = HorizontalAlignment.Center, BackColor = SystemColors.Window, Cursor = Cursors.Hand };
                // Starts empty; SetKey below fills both Tag and Text.
                tx.Tag = ""; // nome interno atual (o Text pode ser o símbolo de scroll)
                txKey[i, k] = tx;
                // The primary key reads "bind_" + id, e.g. "bind_FIRE", and the alternate adds
                // "2", e.g. "bind_FIRE2", falling back to ActKey.
                SetKey(tx, Get("bind_" + ActId[i] + (k == 1 ? "2" : ""), ActKey[i, k]));
                tx.Enter += delegate { tx.BackColor = Color.LightYellow; };
                tx.Leave += delegate { tx.BackColor = SystemColors.Window; };
                // Marking every key as an input key lets Tab, arrows and Enter reach KeyDown
                // instead of moving focus or pressing a button.
                tx.PreviewKeyDown += delegate(object s, PreviewKeyDownEventArgs e) { e.IsInputKey = true; };
                tx.KeyDown += delegate(object s, KeyEventArgs e)
                {
                    // The key is swallowed so nothing is typed. Delete unbinds, and a key KeyName
                    // cannot name leaves the binding unchanged.
                    e.SuppressKeyPress = true; e.Handled = true;
                    TextBox box = (TextBox)s;
                    if (e.KeyCode == Keys.Delete) { SetKey(box, "NONE"); return; }
                    string name = KeyName(e.KeyCode);
                    if (name != null) SetKey(box, name);
                };
                // The left button is not mapped here because clicking focuses the box; Mouse1 is
                // bound by double-click instead.
                tx.MouseDown += delegate(object s, MouseEventArgs e)
                {
                    TextBox box = (TextBox)s;
                    box.Focus();
                    // botões do mouse (exceto o esquerdo) também viram teclas
                    if (e.Button == MouseButtons.Right) SetKey(box, "MOUSE2");
                    else if (e.Button == MouseButtons.Middle) SetKey(box, "MOUSE3");
                    else if (e.Button == MouseButtons.XButton1) SetKey(box, "MOUSE4");
                    else if (e.Button == MouseButtons.XButton2) SetKey(box, "MOUSE5");
                };
                tx.DoubleClick += delegate(object s, EventArgs e) { SetKey((TextBox)s, "MOUSE1"); };
                // Any wheel movement binds a direction: positive Delta is up, and zero or negative
                // is down.
                tx.MouseWheel += delegate(object s, MouseEventArgs e)
                    { SetKey((TextBox)s, e.Delta > 0 ? "WHEELUP" : "WHEELDOWN"); };
                pn.Controls.Add(tx);
            }
            // Only actions that have a default button get a combo box.
            if (ActBtn[i] != "")
            {
                ComboBox cb = new ComboBox { Location = new Point(292, y), Width = 64, DropDownStyle = ComboBoxStyle.DropDownList };
                cb.Items.AddRange(BtnList);
                string b = Get("btn_" + ActId[i], ActBtn[i]);
                int bi = Array.IndexOf(BtnList, b);
                // A saved button that is not in BtnList falls back to the action's default.
                cb.SelectedIndex = bi < 0 ? Array.IndexOf(BtnList, ActBtn[i]) : bi;
                cbBtn[i] = cb;
                pn.Controls.Add(cb);
            }
        }
        gk.Controls.Add(new Label { Text = T("Clique na caixa e pressione a tecla; botão direito/do meio, roda ou duplo clique (Mouse1) também valem. Del limpa."),
            Location = new Point(10, 262), Size = new Size(380, 30), ForeColor = Color.DimGray, Font = new Font("Segoe UI", 7.5f) });
        Button dflt = new Button { Text = T("Padrão"), Location = new Point(310, 18), Width = 76 };
        gk.Controls.Add(dflt);
        // Restores ActKey and ActBtn in the controls only; nothing is written until SaveCfg runs.
        dflt.Click += delegate {
            for (int i = 0; i < ActId.Length; i++)
            {
                for (int k = 0; k < 2; k++) SetKey(txKey[i, k], ActKey[i, k]);
                if (cbBtn[i] != null) cbBtn[i].SelectedIndex = Array.IndexOf(BtnList, ActBtn[i]);
            }
        };

        t.Controls.Add(new Label { Text = T("Menus: mouse clica. Em partida, aperte a tecla de alternar (Tab): o mouse vira mira (cursor em cruz) e não toca nos botões da tela. Pausa volta ao modo menu."),
            Location = new Point(12, 384), Size = new Size(404, 44), ForeColor = Color.DimGray, Font = new Font("Segoe UI", 7.5f) });
    }

    // guarda o nome interno da tecla no Tag e mostra um nome amigável
    static void SetKey(TextBox tx, string name)
    {
        // Tag keeps the internal name used by SaveCfg and Play, and Text only shows it, with "-"
        // for NONE and an arrow for the wheel.
        tx.Tag = name;
        tx.Text = name == "NONE" ? "-"
            : name == "WHEELUP" ? "Scroll " + '▲'
            : name == "WHEELDOWN" ? "Scroll " + '▼'
            : name;
    }

    // nome da tecla como é gravado na config; null se a tecla não tiver nome
    static string KeyName(Keys k)
    {
        // letras e números
        if (k >= Keys.A && k <= Keys.Z) return ((char)k).ToString();
        // The Keys values for A to Z and D0 to D9 equal the character codes of those letters and
        // digits, so the cast gives the character. F keys are counted from F1, e.g. F5 gives "F5".
        if (k >= Keys.D0 && k <= Keys.D9) return ((char)k).ToString();
        if (k >= Keys.F1 && k <= Keys.F12) return "F" + ((int)k - (int)Keys.F1 + 1);
        switch (k)
        {
            case Keys.Space: return "SPACE";
            // These are the generic modifier codes, so the left and right keys record the same
            // name.
            case Keys.ShiftKey: return "SHIFT";
            case Keys.ControlKey: return "CTRL";
            case Keys.Menu: return "ALT";
            case Keys.Tab: return "TAB";
            case Keys.Escape: return "ESC";
            case Keys.Return: return "ENTER";
            case Keys.Back: return "BACKSPACE";
            case Keys.Up: return "UP";
            case Keys.Down: return "DOWN";
            case Keys.Left: return "LEFT";
            case Keys.Right: return "RIGHT";
            case Keys.Insert: return "INSERT";
            case Keys.Home: return "HOME";
            case Keys.End: return "END";
            case Keys.PageUp: return "PAGEUP";
            case Keys.PageDown: return "PAGEDOWN";
        }
        return null; // tecla sem nome no jogo
    }

    void BuildAdvanced(TabPage t)
    {
        GroupBox gr = new GroupBox { Text = T("Janela e resolução"), Bounds = new Rectangle(8, 8, 396, 136) };
        t.Controls.Add(gr);
        gr.Controls.Add(L(T("Resolução da janela:"), 12, 28));
        cbRes = new ComboBox { Location = new Point(150, 24), Width = 232, DropDownStyle = ComboBoxStyle.DropDownList };
        cbRes.Items.AddRange(ResNames);
        // The saved index is clamped into the ResNames range, so a stale value picks the nearest
        // valid entry.
        cbRes.SelectedIndex = Math.Max(0, Math.Min(ResNames.Length - 1, GetInt("winres", 0)));
        gr.Controls.Add(cbRes);
        gr.Controls.Add(L(T("Personalizada:"), 12, 60));
        // Custom window sizes are limited to 320 to 16384 wide and 240 to 16384 high, and saved
        // values are clamped to those limits.
        nudW = new NumericUpDown { Location = new Point(150, 56), Width = 70, Minimum = 320, Maximum = 16384,
            Value = Math.Max(320, Math.Min(16384, GetInt("winw", 1280))) };
        nudH = new NumericUpDown { Location = new Point(240, 56), Width = 70, Minimum = 240, Maximum = 16384,
            Value = Math.Max(240, Math.Min(16384, GetInt("winh", 720))) };
        gr.Controls.Add(nudW); gr.Controls.Add(L("x", 225, 60)); gr.Controls.Add(nudH);
        gr.Controls.Add(L(T("Tamanho da janela:"), 12, 96));
        tbPct = new TrackBar { Location = new Point(146, 88), Width = 130, Minimum = 30, Maximum = 100, TickFrequency = 10,
            Value = Math.Max(30, Math.Min(100, GetInt("winpct", 70))) };
        lbPct = new Label { Location = new Point(282, 96), AutoSize = true };
        tbPct.ValueChanged += delegate { lbPct.Text = tbPct.Value + T("% da tela"); };
        lbPct.Text = tbPct.Value + T("% da tela");
        gr.Controls.Add(tbPct); gr.Controls.Add(lbPct);

        GroupBox gs = new GroupBox { Text = T("Renderização"), Bounds = new Rectangle(8, 150, 396, 134) };
        t.Controls.Add(gs);
        gs.Controls.Add(L(T("Proporção da tela:"), 12, 28));
        cbAspect = new ComboBox { Location = new Point(150, 24), Width = 232, DropDownStyle = ComboBoxStyle.DropDownList };
        foreach (Aspect a in Aspects) cbAspect.Items.Add(a.Name);
        cbAspect.SelectedIndex = Math.Max(0, Math.Min(Aspects.Length - 1, GetInt("aspect", 0)));
        gs.Controls.Add(cbAspect);
        gs.Controls.Add(L(T("Qualidade (supersampling):"), 12, 60));
        cbScale = new ComboBox { Location = new Point(190, 56), Width = 192, DropDownStyle = ComboBoxStyle.DropDownList };
        cbScale.Items.AddRange(new object[] { T("1x - nativo (mais rápido)"), T("2x (recomendado)"), "3x", T("4x (pesado)") });
        // Scale is stored as 1 to 4 and the combo index is scale minus one; e.g. the default 2
        // selects "2x", and a stored 9 clamps to 4x.
        cbScale.SelectedIndex = Math.Max(1, Math.Min(4, GetInt("scale", 2))) - 1;
        gs.Controls.Add(cbScale);
        gs.Controls.Add(L(T("Filtro de imagem:"), 12, 92));
        cbFilter = new ComboBox { Location = new Point(150, 88), Width = 232, DropDownStyle = ComboBoxStyle.DropDownList };
        cbFilter.Items.Add(T("Suave (linear)"));
        cbFilter.Items.Add(T("Pixelado (nearest)"));
        // Any stored filter other than "nearest" selects linear.
        cbFilter.SelectedIndex = Get("filter", "linear") == "nearest" ? 1 : 0;
        gs.Controls.Add(cbFilter);

        GroupBox go = new GroupBox { Text = T("Outros"), Bounds = new Rectangle(8, 290, 396, 98) };
        t.Controls.Add(go);
        ckVsync = new CheckBox { Text = "VSync", Location = new Point(14, 24), AutoSize = true, Checked = Get("vsync", "1") == "1" };
        go.Controls.Add(ckVsync);
        go.Controls.Add(L(T("Limite de FPS:"), 14, 56));
        cbFps = new ComboBox { Location = new Point(110, 52), Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };
        cbFps.Items.AddRange(new object[] { "30", T("60 (original)"), "90", "120", "144", "165", "240", T("Sem limite") });
        string fps = Get("fps", "60");
        // This lookup must stay aligned with the cbFps items and FpsVal, where "0" means no limit.
        // An unknown value falls back to index 1, which is 60.
        int fi = Array.IndexOf(new string[] { "30", "60", "90", "120", "144", "165", "240", "0" }, fps);
        cbFps.SelectedIndex = fi < 0 ? 1 : fi;
        go.Controls.Add(cbFps);
        ckProf = new CheckBox { Text = T("Diagnóstico (perf_log.txt)"), Location = new Point(200, 24), AutoSize = true, Checked = Get("prof", "0") == "1" };
        go.Controls.Add(ckProf);
        go.Controls.Add(new Label { Text = T("Acima de 60 altera o passo da lógica (experimental)"), Location = new Point(14, 72), AutoSize = true, ForeColor = Color.DimGray, Font = new Font("Segoe UI", 7.5f) });

        lbInfo = new Label { Location = new Point(12, 394), AutoSize = true, ForeColor = Color.DimGray };
        t.Controls.Add(lbInfo);

        // Keeps the enabled fields and the internal-size label in step with each selection.
        cbRes.SelectedIndexChanged += delegate { UpdateAdvancedState(); };
        cbAspect.SelectedIndexChanged += delegate { UpdateAdvancedState(); };
        cbScale.SelectedIndexChanged += delegate { UpdateAdvancedState(); };
    }

    void UpdateAdvancedState()
    {
        // The custom size fields are enabled only for the last entry, and the percentage slider
        // only for the automatic one.
        bool custom = cbRes.SelectedIndex == ResNames.Length - 1, auto = cbRes.SelectedIndex == 0;
        nudW.Enabled = nudH.Enabled = custom;
        tbPct.Enabled = auto;
        int rw = Aspects[cbAspect.SelectedIndex].W, sc = cbScale.SelectedIndex + 1;
        // Internal size is the aspect width and 576, both times the scale; e.g. 21:9 at 3x gives
        // 1344*3 x 576*3 = 4032 x 1728.
        lbInfo.Text = T("Renderização interna: ") + (rw * sc) + " x " + (576 * sc) + " px";
    }

    /// <summary>
    /// Rewrites the whole file from the controls, so only the keys listed here survive. skipver is
    /// copied from cfg because no control holds it.
    /// </summary>
    void SaveCfg()
    {
        // profile is written as the cleaned name, empty for the default profile.
        List<string> lines = new List<string> {
            "app=" + lbApp.Text,
            "profile=" + CurProfile(),
            "showname=" + (ckShowName.Checked ? 1 : 0),
            "scale=" + (cbScale.SelectedIndex + 1),
            "winpct=" + tbPct.Value,
            "aspect=" + cbAspect.SelectedIndex,
            "winres=" + cbRes.SelectedIndex,
            "winw=" + (int)nudW.Value,
            "winh=" + (int)nudH.Value,
            "fullscreen=" + (ckFull.Checked ? 1 : 0),
            "vsync=" + (ckVsync.Checked ? 1 : 0),
            "filter=" + (cbFilter.SelectedIndex == 1 ? "nearest" : "linear"),
            "audio=" + (ckAudio.Checked ? 1 : 0),
            "pad=" + (ckPad.Checked ? 1 : 0),
            "padDead=" + tbDead.Value,
            "fps=" + FpsVal(),
            "kbm=" + (ckKbm.Checked ? 1 : 0),
            "prof=" + (ckProf.Checked ? 1 : 0),
            "upd=" + (ckUpd.Checked ? 1 : 0),
            "skipver=" + Get("skipver", ""),
            "lang=" + I18n.Codes[Math.Max(0, cbLang.SelectedIndex)],
            "glang=" + GLangCode[Math.Max(0, cbGLang.SelectedIndex)] };
        // Bindings are written from each box's Tag, and the button from the combo's selected item
        // when that action has one.
        for (int i = 0; i < ActId.Length; i++)
        {
            lines.Add("bind_" + ActId[i] + "=" + txKey[i, 0].Tag);
            lines.Add("bind_" + ActId[i] + "2=" + txKey[i, 1].Tag);
            if (cbBtn[i] != null) lines.Add("btn_" + ActId[i] + "=" + cbBtn[i].SelectedItem);
        }
        // A failed write is ignored, so callers such as Play and FormClosing carry on.
        try { File.WriteAllLines(cfgFile, lines); } catch { }
    }

    // cópia recursiva dos arquivos do save (sem os .tmp)
    static void CopyDir(string src, string dst)
    {
        // Creates the destination first, then overwrites files of the same name and recurses into
        // every subfolder, skipping .tmp files at each level.
        Directory.CreateDirectory(dst);
        foreach (string f in Directory.GetFiles(src))
            if (!f.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase))
                File.Copy(f, Path.Combine(dst, Path.GetFileName(f)), true);
        foreach (string d in Directory.GetDirectories(src))
            CopyDir(d, Path.Combine(dst, Path.GetFileName(d)));
    }

    void Backup()
    {
        string prof = CurProfile();
        string sd = SaveDir(prof);
        // A missing folder, or one with no files anywhere below it, ends here without creating a
        // backup folder.
        if (!Directory.Exists(sd) || Directory.GetFiles(sd, "*", SearchOption.AllDirectories).Length == 0)
        { lbSt.Text = T("Nada para salvar: o perfil ainda não tem arquivos."); return; }
        // The folder name is the profile, or "padrao" for the default, plus the local time to the
        // second. Two backups in the same second share one folder, and the later copy overwrites
        // files.
        string bak = Path.Combine(bakRoot, (prof == "" ? "padrao" : prof) + "_" +
            DateTime.Now.ToString("yyyyMMdd_HHmmss"));
        Directory.CreateDirectory(bak);
        foreach (string f in Directory.GetFiles(sd))
            if (!f.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase))
                File.Copy(f, Path.Combine(bak, Path.GetFileName(f)), true);
        if (prof != "") // no perfil padrão as subpastas são os outros perfis
            foreach (string d in Directory.GetDirectories(sd))
                CopyDir(d, Path.Combine(bak, Path.GetFileName(d)));
        lbSt.Text = T("Backup criado: ") + Path.GetFileName(bak);
    }

    void Restore()
    {
        // The backup root is created so the folder dialog can start inside it.
        Directory.CreateDirectory(bakRoot);
        using (FolderBrowserDialog d = new FolderBrowserDialog { SelectedPath = bakRoot,
            Description = T("Escolha a pasta de backup a restaurar no perfil atual") })
        {
            if (d.ShowDialog() != DialogResult.OK) return;
            if (MessageBox.Show(T("Substituir o save do perfil '") + cbProf.Text + T("' por este backup?"),
                T("Restaurar"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            string sd = SaveDir(CurProfile());
            Directory.CreateDirectory(sd);
            // Only files directly in the save folder are deleted. Subfolders stay, and CopyDir
            // then overwrites files of the same name inside them.
            foreach (string f in Directory.GetFiles(sd)) File.Delete(f); // esvazia: remove arquivos que sobrariam
            CopyDir(d.SelectedPath, sd);
            lbSt.Text = T("Restaurado de: ") + Path.GetFileName(d.SelectedPath);
        }
    }

    /// <summary>
    /// A selection of -1 is clamped to index 0, which is "30".
    /// </summary>
    string FpsVal()
    {
        return new string[] { "30", "60", "90", "120", "144", "165", "240", "0" }[Math.Max(0, cbFps.SelectedIndex)];
    }

    // retorna o app contido no zip ("Payload/X.app/") ou null; known = IPA do Xenowerk 2.0.7
    static string IpaApp(ZipArchive zip, out bool known)
    {
        // Returns the first entry under Payload/ whose first folder ends in .app and holds an
        // Info.plist. Entry order in the zip decides which one that is if there are several.
        known = false;
        foreach (ZipArchiveEntry e in zip.Entries)
        {
            string full = e.FullName;
            if (!full.StartsWith("Payload/", StringComparison.OrdinalIgnoreCase)) continue;
            // The slash is searched from position 8, just after "Payload/"; e.g. "Payload/A.app/x"
            // gives slash 13 and app "Payload/A.app/".
            int slash = full.IndexOf('/', 8);
            if (slash < 0) continue;
            string app = full.Substring(0, slash + 1);
            if (!app.EndsWith(".app/", StringComparison.OrdinalIgnoreCase) ||
                zip.GetEntry(app + "Info.plist") == null) continue;
            byte[] plist;
            using (MemoryStream ms = new MemoryStream())
            {
                using (Stream s = zip.GetEntry(app + "Info.plist").Open()) s.CopyTo(ms);
                plist = ms.ToArray();
            }
            // known is true only when all three substrings occur in the plist bytes read as ASCII.
            // Otherwise the app is still returned with known false, so callers can ask the user or
            // go on.
            string txt = Encoding.ASCII.GetString(plist);
            known = txt.IndexOf("com.", StringComparison.Ordinal) >= 0 &&
                txt.IndexOf("2.0.7", StringComparison.Ordinal) >= 0 &&
                txt.IndexOf("enowerk", StringComparison.Ordinal) >= 0;
            return app;
        }
        return null;
    }

    // extrai o .app de dentro do .ipa para root\<Nome>.app
    static string ExtractIpa(string ipa, string root, Action<int> pct)
    {
        ZipArchive zip;
        // A file that is not a zip maps to code 2, and any other open failure to code 1 with the
        // system message.
        try { zip = ZipFile.OpenRead(ipa); }
        catch (InvalidDataException)
        { throw new BuildError(2, T("Este arquivo não parece um IPA válido. Escolha o .ipa do Xenowerk 2.0.7.")); }
        catch (Exception e) { throw new BuildError(1, T("Não consegui ler o IPA: ") + e.Message); }

        using (zip)
        {
            bool known;
            string app = IpaApp(zip, out known); // "Payload/X.app/"
            if (app == null) throw new BuildError(3, T("Este arquivo não parece um IPA válido (não há Payload/*.app com Info.plist)."));
            // Removes "Payload/" and the trailing slash; e.g. "Payload/Game.app/" has length 17,
            // so Substring(8, 8) gives "Game.app".
            string outDir = Path.GetFullPath(Path.Combine(root, app.Substring(8, app.Length - 9)));
            // nunca sai de root (um nome como "..\X.app" apontaria para uma pasta de fora)
            if (!outDir.StartsWith(Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new BuildError(3, T("Este arquivo não parece um IPA válido (não há Payload/*.app com Info.plist)."));
            // Any earlier extraction is deleted so no files from it remain next to the new ones.
            if (Directory.Exists(outDir)) Directory.Delete(outDir, true);

            // total: arquivos do .app (sem as entradas de pasta)
            int total = 0, done = 0;
            // Entries with an empty Name are folder entries and are not counted; extraction below
            // skips them too.
            foreach (ZipArchiveEntry e in zip.Entries)
                if (e.FullName.StartsWith(app, StringComparison.Ordinal) && e.Name != "") total++;

            // The trailing separator stops a sibling such as "Xenowerk.app2" from passing the
            // prefix test below.
            string prefix = outDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (ZipArchiveEntry e in zip.Entries)
            {
                if (!e.FullName.StartsWith(app, StringComparison.Ordinal) || e.Name == "") continue;
                // nunca sai de outDir (proteção contra entradas como Payload/App.app/../../algo)
                string dest = Path.GetFullPath(Path.Combine(outDir, e.FullName.Substring(app.Length).Replace('/', Path.DirectorySeparatorChar)));
                // Entries that resolve outside the bundle folder are skipped without error.
                if (!dest.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;
                try
                {
                    // Extraction failures map to codes 14 (damaged data), 16 (unsupported
                    // compression) and 17 (write failure), which Prepare passes on as exit codes.
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    e.ExtractToFile(dest, true);
                }
                catch (InvalidDataException)
                { throw new BuildError(14, T("A extração do jogo falhou: o IPA parece danificado.")); }
                catch (NotSupportedException)
                { throw new BuildError(16, T("A extração do jogo falhou: o IPA usa uma compressão que esta versão não lê.")); }
                catch (IOException ex)
                { throw new BuildError(17, T("A extração do jogo falhou: não consegui gravar os arquivos. Verifique o espaço livre no disco.") + "\n" + ex.Message); }
                // With 200 files, progress is reported at 25 and 50 files as 12 and 25 percent. A
                // final partial batch is not reported, and Max(1, total) avoids dividing by zero.
                if (++done % 25 != 0 || pct == null) continue; // muitos arquivos: atualiza a cada 25
                pct(done * 100 / Math.Max(1, total));
            }
            // The bundle is accepted only if the main binary ended up at its root.
            if (!File.Exists(Path.Combine(outDir, "Xenowerk")))
                throw new BuildError(3, T("Extração concluída, mas o executável 'Xenowerk' não está no IPA. Verifique se é o IPA correto."));
            return outDir;
        }
    }

    // escolhe o .ipa do Xenowerk 2.0.7 e extrai o .app para lá, apontando o launcher
    void ImportIpa()
    {
        string sel;
        using (OpenFileDialog d = new OpenFileDialog { Title = T("Selecione o IPA do Xenowerk 2.0.7"),
            Filter = T("IPA (*.ipa)|*.ipa|Todos os arquivos|*.*") })
        {
            if (d.ShowDialog() != DialogResult.OK) return;
            sel = d.FileName;
        }
        // prev keeps the old path because lbApp shows progress text during extraction. It is set
        // to null only on success, so finally restores the old path on every other exit.
        string prev = lbApp.Text;
        try
        {
            Cursor = Cursors.WaitCursor;
            Enabled = false;
            bool known;
            string app;
            // The archive is opened here only to inspect it; ExtractIpa opens it again to extract.
            try { using (ZipArchive z = ZipFile.OpenRead(sel)) app = IpaApp(z, out known); }
            catch (Exception)
            { MessageBox.Show(T("Este arquivo não parece um IPA válido. Escolha o .ipa do Xenowerk 2.0.7."), "Xenowerk", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
            if (app == null)
            { MessageBox.Show(T("Este arquivo não parece um IPA válido (não há Payload/*.app com Info.plist)."), "Xenowerk", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
            if (!known && MessageBox.Show(T("Não consegui confirmar que este IPA é o Xenowerk 2.0.7 (o recompilado só funciona com essa versão). Extrair mesmo assim?"),
                    "Xenowerk", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            string gameDir = Path.Combine(dir, "game");
            // Computed the same way as in ExtractIpa, so the overwrite question refers to the
            // folder that would be replaced.
            string outDir = Path.GetFullPath(Path.Combine(gameDir, app.Substring(8, app.Length - 9)));
            if (Directory.Exists(outDir) && MessageBox.Show(T("Já existe um jogo extraído em:\n") + outDir + T("\n\nSubstituir? (os saves em save\\ não são afetados)"),
                    "Xenowerk", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // Extraction runs on the UI thread with the form disabled, and DoEvents lets the label
            // repaint between batches.
            outDir = ExtractIpa(sel, gameDir, delegate(int p) { lbApp.Text = T("Extraindo... ") + p + "%"; Application.DoEvents(); });
            lbApp.Text = outDir;
            SaveCfg();
            prev = null;
        }
        catch (BuildError e)
        { MessageBox.Show(e.Message, "Xenowerk", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
        catch (Exception e)
        { MessageBox.Show(T("Falha ao importar o IPA:\n") + e.Message, "Xenowerk", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
        finally
        {
            Enabled = true;
            Cursor = Cursors.Default;
            if (prev != null) lbApp.Text = prev;
        }
        // Reached only after a successful import, since every failure or refusal returns inside
        // the try.
        if (BuildGame(lbApp.Text))
            MessageBox.Show(T("Jogo pronto. Aperte JOGAR."), "Xenowerk", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    // prepara o jogo (Builder) se ainda não estiver pronto, mostrando o progresso
    bool BuildGame(string app)
    {
        // An already prepared game returns at once without showing the dialog.
        if (Builder.IsBuilt(dir, app)) return true;
        // cancel is set by the UI and read by the worker through Build's callback. ok and err are
        // set by the worker and read after ShowDialog returns.
        bool cancel = false, ok = false;
        string err = null;
        using (Form f = new Form
        {
            Text = T("Preparando o jogo"), ClientSize = new Size(420, 132),
            StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false, MinimizeBox = false, ControlBox = false, Font = Font
        })
        {
            f.Controls.Add(new Label { Text = T("O código do jogo é traduzido e compilado a partir do seu IPA. Só acontece na primeira vez (e após atualizações); leva alguns minutos."),
                Location = new Point(12, 10), Size = new Size(396, 34) });
            Label lb = new Label { Location = new Point(12, 50), Size = new Size(396, 18), AutoEllipsis = true };
            // Maximum 1000 turns the fraction into per-mille steps; e.g. 0.4567 becomes 456.
            ProgressBar pb = new ProgressBar { Location = new Point(12, 70), Size = new Size(396, 18), Maximum = 1000 };
            Button bc = new Button { Text = T("Cancelar"), Location = new Point(316, 98), Width = 92 };
            bc.Click += delegate { cancel = true; bc.Enabled = false; lb.Text = T("Cancelando..."); };
            f.Controls.AddRange(new Control[] { lb, pb, bc });
            // relógio próprio: Environment.TickCount fica negativo após ~25 dias ligado
            Stopwatch clock = Stopwatch.StartNew();
            // Starting at -100 lets the first update through: 0 - (-100) = 100, which is not below
            // 100.
            long lastTick = -100;
            Builder.Progress pr = delegate(double x, string t)
            {
                // espaça os updates da UI (>=100ms entre eles); o valor final sempre passa
                long now = clock.ElapsedMilliseconds;
                // A fraction of 1.0 or more skips the throttle, so the final value always reaches
                // the bar.
                if (x < 1.0 && now - System.Threading.Interlocked.Read(ref lastTick) < 100) return;
                System.Threading.Interlocked.Exchange(ref lastTick, now);
                try { f.BeginInvoke((MethodInvoker)delegate // a UI só é tocada na thread dela
                    { if (!cancel) lb.Text = t; pb.Value = Math.Max(0, Math.Min(1000, (int)(x * 1000))); }); }
                catch { /* janela já fechada */ }
            };
            f.Shown += delegate
            {
                // The worker starts on Shown, when the dialog handle exists for its BeginInvoke
                // calls.
                System.Threading.Thread th = new System.Threading.Thread(delegate()
                {
                    try
                    {
                        Builder.Build(dir, dir, app, pr, delegate { return cancel; });
                        ok = true;
                    }
                    catch (BuildError be) { if (be.Code != 26) err = be.Message; } // 26 = cancelado
                    catch (Exception e) { err = T("A preparação falhou: ") + e.Message; }
                    // Closing the dialog ends ShowDialog below, after which err and ok are read.
                    try { f.BeginInvoke((MethodInvoker)delegate { f.Close(); }); } catch { }
                });
                // A background thread does not keep the process alive if the launcher exits first.
                th.IsBackground = true;
                th.Start();
            };
            f.ShowDialog(this);
        }
        if (err != null) MessageBox.Show(err, T("Preparando o jogo"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        return ok;
    }

    void Play()
    {
        // The game executable sits next to the launcher, and the bundle path is passed quoted as
        // its only argument.
        string exe = Path.Combine(dir, "xenowerk.exe");
        string app = lbApp.Text;
        // The bundle must contain the main binary before any build or launch is tried.
        if (!File.Exists(Path.Combine(app, "Xenowerk")))
        {
            MessageBox.Show(T("Jogo não encontrado. Use \"Importar IPA...\" (o .ipa do Xenowerk 2.0.7) ou \"Pasta...\" (pasta Xenowerk.app já extraída)."), "Xenowerk",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        if (!BuildGame(app)) return;
        SaveCfg();
        ProcessStartInfo psi = new ProcessStartInfo(exe, "\"" + app + "\"");
        psi.WorkingDirectory = dir;
        // EnvironmentVariables are only applied to the child process when UseShellExecute is
        // false.
        psi.UseShellExecute = false;
        psi.CreateNoWindow = true;
        StringDictionary env = psi.EnvironmentVariables;
        // Render size is the chosen aspect width by a fixed 576, multiplied by XW_SCALE in the
        // game.
        env["XW_W"] = Aspects[cbAspect.SelectedIndex].W.ToString();
        env["XW_H"] = "576";
        env["XW_SCALE"] = (cbScale.SelectedIndex + 1).ToString();
        env["XW_FILTER"] = cbFilter.SelectedIndex == 1 ? "nearest" : "linear";
        env["XW_FULLSCREEN"] = ckFull.Checked ? "1" : "0";
        env["XW_VSYNC"] = ckVsync.Checked ? "1" : "0";
        env["XW_FPS"] = FpsVal();
        env["XW_QUIET"] = "1";
        // XW_LANG is set only when a language other than automatic is chosen.
        if (GLangCode[Math.Max(0, cbGLang.SelectedIndex)] != "")
            env["XW_LANG"] = GLangCode[cbGLang.SelectedIndex];
        if (ckProf.Checked) env["XW_PROF"] = "1";
        // Exactly one window size mode is sent: a percentage for index 0, custom fields for the
        // last entry, or the ResSizes row; e.g. index 4 gives 1920 x 1080.
        int ri = cbRes.SelectedIndex;
        if (ri == 0) env["XW_WINPCT"] = tbPct.Value.ToString();
        else if (ri == ResNames.Length - 1) { env["XW_WINW"] = ((int)nudW.Value).ToString(); env["XW_WINH"] = ((int)nudH.Value).ToString(); }
        else { env["XW_WINW"] = ResSizes[ri, 0].ToString(); env["XW_WINH"] = ResSizes[ri, 1].ToString(); }
        if (!ckAudio.Checked) env["XW_NOAUDIO"] = "1";
        env["XW_KBM"] = ckKbm.Checked ? "1" : "0";
        for (int i = 0; i < ActId.Length; i++)
        {
            env["XW_BIND_" + ActId[i]] = (string)txKey[i, 0].Tag;
            env["XW_BIND_" + ActId[i] + "2"] = (string)txKey[i, 1].Tag;
            if (cbBtn[i] != null) env["XW_BTN_" + ActId[i]] = (string)cbBtn[i].SelectedItem;
        }
        env["XW_PAD"] = ckPad.Checked ? "1" : "0";
        // The percentage becomes a fraction with a dot separator; e.g. 18 becomes "0.18".
        env["XW_PADDEAD"] = (tbDead.Value / 100.0).ToString(CultureInfo.InvariantCulture);
        string prof = CurProfile();
        // The default profile sends neither variable.
        if (prof != "") // perfil ativo: save separado por nome
        {
            env["XW_PROFILE"] = prof;
            if (ckShowName.Checked) env["XW_PLAYER"] = prof; // nome aparece no menu em vez de "Jogador"
        }
        Process.Start(psi);
        // The launcher closes once the game starts, and FormClosing saves the settings again.
        Close();
    }
}

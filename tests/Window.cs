using System;
using System.IO;
using System.Windows.Forms;

// O Launcher real, criado pelo construtor privado, com launcher.ini e save/ na pasta de onde ele
// os lê (a pasta base do AppDomain); tudo que o teste ou o launcher criam ali é apagado depois.
sealed class Window : IDisposable
{
    public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
    static readonly string[] Made = { "launcher.ini", "save", "save_backups", "recomp", "xenowerk.exe", "xenowerk.build", "play.out" };
    public readonly Launcher Form;
    static readonly System.Collections.Generic.List<Timer> Timers = new System.Collections.Generic.List<Timer>();

    public Window(string ini, Action before = null)
    {
        Clean();
        if (before != null) before();
        File.WriteAllText(Path.Combine(Dir, "launcher.ini"), "upd=0\n" + ini); // sem acesso à rede
        Form = (Launcher)Activator.CreateInstance(typeof(Launcher), true);
        Form.Show();
    }

    public T Get<T>(string field) { return Util.Field<T>(Form, field); }

    public string Ini { get { return File.ReadAllText(Path.Combine(Dir, "launcher.ini")); } }

    public static string At(params string[] parts) { return Path.Combine(Dir, Path.Combine(parts)); }

    // clica no controle com este texto (OnClick, como um clique, em qualquer aba)
    public void Click(string text) { Util.Call(Find(Form, text), "OnClick", EventArgs.Empty); }

    static Control Find(Control c, string text)
    {
        if (c.Text == text && !(c is Form)) return c;
        foreach (Control k in c.Controls) { Control r = Find(k, text); if (r != null) return r; }
        return null;
    }

    // Responde, um a um, aos diálogos que abrirem a seguir (na mesma thread, durante o modal).
    public static void Answer(params Action<Form>[] steps)
    {
        Timer t = new Timer { Interval = 50 };
        Timers.Add(t);
        int i = 0, ticks = 0;
        Form last = null;
        t.Tick += delegate
        {
            foreach (Form f in Application.OpenForms)
                if (!(f is Launcher) && f != last && f.Visible)
                {
                    last = f;
                    // um passo que falha ainda fecha o diálogo, para o teste não ficar esperando
                    try { steps[i++](f); } catch { f.DialogResult = DialogResult.Cancel; throw; }
                    finally { if (i == steps.Length) t.Stop(); }
                    return;
                }
            if (++ticks > 200) t.Stop();
        };
        t.Start();
    }

    public static Action<Form> Reply(DialogResult r) { return f => f.DialogResult = r; }

    // a FolderBrowserDialog do Mono mostra um Form cujo campo owner é o próprio diálogo
    public static Action<Form> PickFolder(string path)
    {
        return f =>
        {
            ((FolderBrowserDialog)f.GetType().GetField("owner", Util.Any).GetValue(f)).SelectedPath = path;
            f.DialogResult = DialogResult.OK;
        };
    }

    public void Dispose()
    {
        foreach (Timer t in Timers) t.Dispose(); // passos que sobraram não pegam o diálogo do próximo teste
        Timers.Clear();
        if (!Form.IsDisposed) Form.Dispose();
        Clean();
    }

    static void Clean()
    {
        foreach (string n in Made)
        {
            string p = Path.Combine(Dir, n);
            if (Directory.Exists(p)) Directory.Delete(p, true);
            else if (File.Exists(p)) File.Delete(p);
        }
    }
}

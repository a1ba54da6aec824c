// The host's part, as a console program: loads one plugin, binds the host's services to it, prints
// what it raises and runs the commands typed on standard input. It stands in for the real host.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using EvriNo;

namespace PluginHost
{
    /// <summary>
    /// All host state lives in static fields that Main and the command handlers share.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Settings persist as key=value lines in this file, resolved against the working
        /// directory.
        /// </summary>
        const string SettingsFile = "PluginHost.settings";
        static readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        static IVectir plugin;
        /// <summary>
        /// The command most recently created or edited; edit passes it back to the plugin.
        /// </summary>
        static ExtendedCommand lastCommand;

        /// <summary>
        /// Windows Forms and the plugin's dialogs need a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Exactly one argument, the plugin path, is required; otherwise usage is printed and
            // the exit code is 1.
            if (args.Length != 1)
            {
                Console.WriteLine("usage: mono PluginHost.exe Plugins/<folder>/<plugin>.dll");
                Console.WriteLine("commands: run ID | ext ID VALUE... | new ID | edit ID | refresh ID | set bool|int|string|intlist|stringlist ID VALUE... | dialog | quit");
                return 1;
            }
            if (File.Exists(SettingsFile))
            {
                foreach (string line in File.ReadAllLines(SettingsFile).Where(l => l.Contains("=")))
                {
                    // Splits at the first '=', so "a=b=c" stores key "a" with value "b=c"; a later
                    // duplicate key overwrites an earlier one.
                    settings[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
            }

            // A plugin's own dependencies lie beside it in its plugin folder.
            string pluginFolder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            // Resolves a missing dependency by its simple name from the plugin's folder; returning
            // null lets the load fail as it normally would.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(pluginFolder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); } // WPF types do not load under Mono
            // Takes the first concrete type that implements IVectir; First throws if the assembly
            // has none.
            Type type = types.First(t => t.GetInterfaces().Contains(typeof(IVectir)) && !t.IsAbstract);
            plugin = (IVectir)Activator.CreateInstance(type);

            // A missing setting comes back as null, and every save or delete rewrites the whole
            // file at once.
            plugin.BindGetSettingDelegate(key => settings.TryGetValue(key, out string value) ? value : null);
            plugin.BindSaveSettingDelegate((key, value) => { settings[key] = value; SaveSettings(); return true; });
            plugin.BindDeleteSettingDelegate(key => { bool had = settings.Remove(key); SaveSettings(); return had; });
            // Translations return the key itself, and the profile queries return nothing.
            plugin.BindGetMessageTranslationDelegate(key => key);
            plugin.BindRefreshDatasinkDelegate(id => Console.WriteLine("refresh data sink " + id));
            plugin.BindGetProfileNamesDelegate(() => new List<string>());
            plugin.BindGetProfileDelegate((name, size) => null);
            plugin.BindGetProfileDelegateL((name, portrait, landscape) => null);

            // Remote profile events carry extra fields, which are printed only for that event
            // type.
            plugin.PluginEvent += (s, e) => Console.WriteLine("PluginEvent " + e.EventString + " " + e.PluginEventType
                + (e.PluginEventType == PluginEventType.RemoteProfile ? " " + e.ProfileEventType + " " + e.RemoteProfileName + " " + e.MenuName + " " + e.MenuItemName : ""));
            plugin.DataSourceEvent += (s, e) => Console.WriteLine("DataSourceEvent " + e.DataID + " = " + Describe(e));
            plugin.PluginLogEvent += (s, e) => Console.WriteLine("PluginLogEvent " + e.Category + ": " + e.Message);

            // Initialise runs before EnablePlugin and before the descriptors below are read.
            plugin.Initialise();
            plugin.EnablePlugin();
            Console.WriteLine("plugin " + plugin.PluginName + " (" + plugin.TypeOfPlugin + ", id " + plugin.PluginID + ")");
            // A null list of command or event groups prints nothing.
            foreach (CommandGroup g in plugin.CommandGroups ?? new List<CommandGroup>())
                foreach (CommandDescriptor c in g.Commands)
                    Console.WriteLine("command " + g.GroupName + " / " + c.ID + " " + c.Name + " (" + c.Type + ")");
            foreach (EventGroup g in plugin.EventGroups ?? new List<EventGroup>())
                foreach (EventDescriptor ev in g.Events)
                    Console.WriteLine("event " + g.GroupName + " / " + ev.ID + " " + ev.Name);
            PrintData("source", plugin.DataSourceGroups);
            PrintData("sink", plugin.DataSinkGroups);

            // The host is a windowed program: commands run on the thread that runs its message loop.
            Control ui = new Control();
            // Reading Handle forces the window handle to exist, which Invoke from the reader
            // thread needs.
            ui.CreateControl();
            IntPtr unused = ui.Handle;
            // Reads standard input off the UI thread and hands each line over with Invoke, which
            // waits, so commands run one at a time and in order.
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
                {
                    string command = line;
                    ui.Invoke((MethodInvoker)(() => Run(command)));
                }
                // At end of input or on "quit", the plugin is disabled and then closed, and the
                // message loop stops so that Main returns 0.
                ui.Invoke((MethodInvoker)(() => { plugin.DisablePlugin(); plugin.ClosePlugin(); Application.ExitThread(); }));
            }) { IsBackground = true }.Start();
            // Runs the message loop with no main form until ExitThread is called.
            Application.Run();
            return 0;
        }

        /// <summary>
        /// Parses one input line and dispatches it; any exception, including a bad number or a
        /// missing value, is printed instead of ending the host.
        /// </summary>
        static void Run(string line)
        {
            // Quoted text stays one word and keeps its quotes: run 5 "a b" gives the words run, 5
            // and "a b" in quotes.
            List<string> words = Regex.Matches(line, "\"[^\"]*\"|\\S+").Cast<Match>().Select(m => m.Value).ToList();
            if (words.Count == 0)
                return;
            try
            {
                // The ID is the second word, or the third for set: "set int 7 3" gives ID 7 and
                // value 3. A lone word gives ID 0.
                int id = words.Count > 1 ? int.Parse(words[words.Count > 2 && words[0] == "set" ? 2 : 1]) : 0;
                // Values are the words after the ID.
                List<string> values = words.Skip(words[0] == "set" ? 3 : 2).ToList();
                switch (words[0])
                {
                    case "run": Console.WriteLine("-> " + plugin.RunStandardCommand(id)); break;
                    case "ext": Console.WriteLine("-> " + plugin.RunExtendedCommand(id, values.Select(ToPayload).ToList())); break;
                    // A cancelled dialog returns null, which keeps the previous command.
                    case "new": PrintCommand(lastCommand = plugin.GetExtendedCommand(id) ?? lastCommand); break;
                    case "edit": PrintCommand(lastCommand = plugin.EditExtendedCommand(id, lastCommand) ?? lastCommand); break;
                    case "refresh": Console.WriteLine("-> " + plugin.RefreshDataSource(id)); break;
                    case "dialog": plugin.ShowPluginDialog(); break;
                    case "set": Console.WriteLine("-> " + Set(words[1], id, values.Select(Unquote).ToList())); break;
                    default: Console.WriteLine("unknown command " + words[0]); break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e);
            }
        }

        /// <summary>
        /// Converts the values to the type named after set and passes them to the matching plugin
        /// setter; a string value is all the values joined by spaces.
        /// </summary>
        static bool Set(string type, int id, List<string> values)
        {
            switch (type)
            {
                case "bool": return plugin.SetBooleanData(id, bool.Parse(values[0]));
                case "int": return plugin.SetIntegerData(id, int.Parse(values[0]));
                case "string": return plugin.SetStringData(id, string.Join(" ", values));
                case "intlist": return plugin.SetIntegerList(id, values.Select(int.Parse).ToList());
                case "stringlist": return plugin.SetStringList(id, values);
                default: throw new ArgumentException("type is bool, int, string, intlist or stringlist");
            }
        }

        // A quoted value is a string; an unquoted whole number is an integer (its text kept as well).
        static CommandPayload ToPayload(string value)
        {
            CommandPayload payload = new CommandPayload { StringData = Unquote(value) };
            // A quoted 12 stays a string only, while an unquoted 12 also sets IntegerData to 12.
            if (!value.StartsWith("\"") && int.TryParse(value, out int number))
                payload.IntegerData = number;
            return payload;
        }

        static string Unquote(string value)
        {
            // Drops the first and last characters when the value starts with a quote, so "a b"
            // written with quotes becomes a b.
            return value.Length > 1 && value.StartsWith("\"") ? value.Substring(1, value.Length - 2) : value;
        }

        static void PrintCommand(ExtendedCommand command)
        {
            // Each payload prints as its string in quotes, then a slash and its integer.
            Console.WriteLine(command == null ? "no command" : "command " + command.Name + ": "
                + string.Join(", ", (command.Payload ?? new List<CommandPayload>()).Select(p => "\"" + p.StringData + "\"/" + p.IntegerData)));
        }

        static void PrintData(string kind, List<DataGroup> groups)
        {
            foreach (DataGroup g in groups ?? new List<DataGroup>())
                foreach (DataDescriptor d in g.DataList)
                    Console.WriteLine("data " + kind + " " + g.GroupName + " / " + d.ID + " " + d.Name + " (" + d.DataType?.Name + ")");
        }

        /// <summary>
        /// Formats a data event by its declared type: a null type counts as object, images print
        /// their size, and any other type falls back to the object and its type name.
        /// </summary>
        static string Describe(DataSourceEventArgs e)
        {
            if (e.DataType == typeof(bool)) return e.BooleanData.ToString();
            if (e.DataType == typeof(int)) return e.IntegerData.ToString();
            if (e.DataType == typeof(string)) return e.StringData;
            if (e.DataType == typeof(List<int>)) return "[" + string.Join(", ", e.IntegerList) + "]";
            if (e.DataType == typeof(List<string>)) return "[" + string.Join(", ", e.StringList) + "]";
            if (typeof(Image).IsAssignableFrom(e.DataType ?? typeof(object)) && e.ImageData != null) return "image " + e.ImageData.Width + "x" + e.ImageData.Height;
            return e.ObjectData + " (" + e.DataType + ")";
        }

        static void SaveSettings()
        {
            // Rewrites every setting, so the file mirrors the dictionary after each change.
            File.WriteAllLines(SettingsFile, settings.Select(kv => kv.Key + "=" + kv.Value));
        }
    }
}

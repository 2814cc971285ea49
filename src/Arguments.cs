/*
 * Parses command-line tokens into public fields by reflection and can turn the current values back
 * into tokens. Each field name maps to a kebab-case switch: a bare switch turns a boolean on, and
 * switch=value sets a string. Unknown or mistyped tokens are logged and skipped, and the shared
 * Instance parses the process's own command line when the class is first used.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;

namespace Launcher
{
    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicFields)]
    public partial class Arguments
    {
        public bool Silent;
        public bool ForceYes;
        public bool Uninstall;
        public bool LauncherUninstall;
        public bool NoLimitInstanceCount;
        public bool Console;
        public bool NoUncheater;
        public bool DisableSentry;

        public string? Branch;
        public string? LauncherVersion;

        public bool AdminWorkMode;
        public string? WorkMode;
        public string? InstallPath;

        public bool NoProxy;

        /// <summary>
        /// Each true boolean yields its switch, e.g. NoProxy gives --no-proxy, and each non-empty
        /// string yields switch=value; false flags and null or empty strings are omitted.
        /// </summary>
        public IEnumerable<string> ArgumentStrings
        {
            get
            {
                var type = typeof(Arguments);

                foreach (var field in type.GetFields())
                {
                    if (field.FieldType == typeof(bool))
                    {
                        if (Equals(field.GetValue(this), true))
                        {
                            yield return VariableNameToArgumentName(field.Name);
                        }
                    }
                    else if (field.FieldType == typeof(string))
                    {
                        var value = field.GetValue(this) as string;

                        if (!string.IsNullOrEmpty(value))
                        {
                            yield return VariableNameToArgumentName(field.Name) + "=" + value;
                        }
                    }
                }
            }
        }
    }

    public partial class Arguments
    {
        /// <summary>
        /// GetCommandLineArgs puts the program name first, so it is skipped.
        /// </summary>
        public Arguments() : this(Environment.GetCommandLineArgs().Skip(1))
        {
        }

        public Arguments(IEnumerable<string> args)
        {
            var fields = new Dictionary<string, FieldInfo>();

            // GetFields returns only public fields, so the Instance property is not in this table.
            foreach (var field in typeof(Arguments).GetFields())
            {
                var name = VariableNameToArgumentName(field.Name);

                fields.Add(name, field);
            }

            foreach (var arg in args)
            {
                // Equal sign specified
                if (arg.Contains('='))
                {
                    // Splits at the first '=', so later '=' characters stay in the value; only the
                    // name is lowercased, which makes switches case-insensitive while values keep
                    // their case.
                    var index = arg.IndexOf('=');
                    var name = arg[..index].ToLower();
                    var value = arg[(index + 1)..];

                    // Strips one pair of surrounding double quotes, e.g. --install-path="D:\Game"
                    // gives D:\Game; a lone quote is kept because at least two characters are
                    // required.
                    if (value.Length >= 2 && value[0] == value[^1] && value[0] == '"')
                    {
                        value = value[1..^1];
                    }

                    // A value given to a boolean switch, or to an unknown name, is logged and
                    // ignored.
                    if (fields.TryGetValue(name, out var field) && field.FieldType == typeof(string))
                    {
                        field.SetValue(this, value);
                    }
                    else
                    {
                        Diagnostics.Q5Log.WriteFormat(Diagnostics.LogType.Error, "Invalid Command-line Argument: {0} = {1}", name, value);
                    }
                }
                // Turn on specified flag
                else
                {
                    if (fields.TryGetValue(arg.ToLower(), out var field) && field.FieldType == typeof(bool))
                    {
                        field.SetValue(this, true);
                    }
                    else
                    {
                        Diagnostics.Q5Log.WriteFormat(Diagnostics.LogType.Error, "Invalid Command-line Argument: {0}", arg);
                    }
                }
            }

            // Silent and ForceYes survive only together with --uninstall, and --uninstall always
            // turns Console off.
            if (!Uninstall)
            {
                Silent = false;
                ForceYes = false;
            }
            else
            {
                Console = false;
            }
        }
    }

    public partial class Arguments
    {
        /// <summary>
        /// Adds a leading '-' and puts '-' before each uppercase letter, lowercased; since every
        /// field starts with an uppercase letter, AdminWorkMode becomes --admin-work-mode.
        /// </summary>
        private static string VariableNameToArgumentName(string varName)
        {
            var builder = new StringBuilder();

            builder.Append('-');

            foreach (var c in varName)
            {
                if (char.IsUpper(c))
                {
                    builder.Append('-').Append(char.ToLower(c));
                }
                else
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }
    }

    public partial class Arguments
    {
        public static Arguments Instance { get; } = new Arguments();
    }
}

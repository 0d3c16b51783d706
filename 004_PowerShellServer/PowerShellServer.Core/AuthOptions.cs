namespace PowerShellServer.core
{
    /// <summary>
    /// One configuration setting, "name" (a query) or "name=value" (a change), as the
    /// components' Config methods take it (003 CommandLineParser)
    /// </summary>
    public class AuthOptions
    {
        private string name;
        private string value;

        public AuthOptions(string setting)
        {
            int equals = setting.IndexOf('=');
            if (equals < 0)
            {
                name = setting.Trim();
            }
            else
            {
                name = setting.Substring(0, equals).Trim();
                value = setting.Substring(equals + 1);
            }
        }

        /// <summary>The setting's name</summary>
        public string a()
        {
            return name;
        }

        /// <summary>True if the setting has this name (case-insensitive)</summary>
        public bool a(string settingName)
        {
            return string.Compare(name, settingName, System.StringComparison.OrdinalIgnoreCase) == 0;
        }

        public bool IsNamed(string settingName)
        {
            return a(settingName);
        }

        public bool Matches(string settingName)
        {
            return a(settingName);
        }

        /// <summary>True if the setting is a query (no value given)</summary>
        public bool b()
        {
            return value == null;
        }

        public bool IsQuery()
        {
            return b();
        }

        /// <summary>The value as given</summary>
        public string c()
        {
            return value;
        }

        public string GetValue()
        {
            return value;
        }

        /// <summary>The value, trimmed</summary>
        public string f()
        {
            return value.Trim();
        }

        public long e()
        {
            return long.Parse(value.Trim());
        }

        public int g()
        {
            return int.Parse(value.Trim());
        }

        public int GetIntValue()
        {
            return g();
        }

        /// <summary>The value as a boolean: "true"/"false" or a number (non-zero is true)</summary>
        public bool h()
        {
            string text = value.Trim();
            int number;
            if (int.TryParse(text, out number))
            {
                return number != 0;
            }
            return bool.Parse(text);
        }

        public bool GetBoolValue()
        {
            return h();
        }
    }
}

// Stand-in for Generic Mod Config Menu, another mod that is not here: it keeps what a mod registers,
// lists the options with their current values, sets one by name the way its menu would, and calls
// the registered reset and save. Compiled into the example and the tests, since it implements the
// mod's own interface.
using StardewModdingAPI;
using VelviTia;

namespace GenericModConfigMenu
{
    public class ConfigMenu : IGenericModConfigMenuApi
    {
        public const string UniqueId = "spacechase0.GenericModConfigMenu";

        private Action? reset;
        private Action? save;

        public List<string> SectionTitles { get; } = new();
        public List<Option> Options { get; } = new();

        public record Option(string Name, string? Tooltip, Func<object> GetValue, Action<object> SetValue, int? Min = null, int? Max = null, string[]? AllowedValues = null)
        {
            public override string ToString() => $"{Name} = {GetValue()}";
        }

        public void Register(IManifest mod, Action reset, Action save, bool titleScreenOnly = false)
        {
            this.reset = reset;
            this.save = save;
        }

        public void AddSectionTitle(IManifest mod, Func<string> text, Func<string>? tooltip = null) => SectionTitles.Add(text());

        public void AddBoolOption(IManifest mod, Func<bool> getValue, Action<bool> setValue, Func<string> name, Func<string>? tooltip = null, string? fieldId = null)
            => Options.Add(new Option(name(), tooltip?.Invoke(), () => getValue(), value => setValue((bool)value)));

        public void AddNumberOption(IManifest mod, Func<int> getValue, Action<int> setValue, Func<string> name, Func<string>? tooltip = null, int? min = null, int? max = null, int? interval = null, Func<int, string>? formatValue = null, string? fieldId = null)
            => Options.Add(new Option(name(), tooltip?.Invoke(), () => getValue(), value => setValue((int)value), min, max));

        public void AddTextOption(IManifest mod, Func<string> getValue, Action<string> setValue, Func<string> name, Func<string>? tooltip = null, string[]? allowedValues = null, Func<string, string>? formatAllowedValue = null, string? fieldId = null)
            => Options.Add(new Option(name(), tooltip?.Invoke(), () => getValue(), value => setValue((string)value), AllowedValues: allowedValues));

        /// <summary>As the menu would: a number is clamped to min..max, a text is taken only among the allowed values.</summary>
        public void Set(string name, object value)
        {
            var option = Options.Single(option => option.Name == name);
            if (value is int number)
                value = Math.Clamp(number, option.Min ?? int.MinValue, option.Max ?? int.MaxValue);
            if (value is string text && option.AllowedValues?.Contains(text) == false)
                return;
            option.SetValue(value);
        }

        public void Reset() => reset?.Invoke();

        public void Save() => save?.Invoke();
    }
}

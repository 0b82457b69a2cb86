// Stand-in for SMAPI (StardewModdingAPI), which is not on these machines: only what the mod calls,
// written from its calls, plus the host's side that SMAPI plays (loading a mod from its folder,
// raising the events). Not SMAPI's code.
using System.Reflection;
using System.Text.Json;
using StardewModdingAPI.Events;
using StardewModdingAPI.Framework;
using StardewValley;

namespace StardewModdingAPI
{
    /// <summary>A mod's entry class; the host sets Helper, Monitor and ModManifest before it calls Entry.</summary>
    public abstract class Mod
    {
        public IModHelper Helper { get; internal set; } = null!;
        public IMonitor Monitor { get; internal set; } = null!;
        public IManifest ModManifest { get; internal set; } = null!;

        public abstract void Entry(IModHelper helper);
    }

    public interface IModHelper
    {
        ModEvents Events { get; }
        ModRegistry ModRegistry { get; }

        /// <summary>Reads config.json in the mod's folder, first writing a new TConfig there when the file is missing.</summary>
        TConfig ReadConfig<TConfig>() where TConfig : class, new();

        void WriteConfig<TConfig>(TConfig config) where TConfig : class, new();
    }

    public interface IMonitor
    {
        void Log(string message, LogLevel level);
    }

    public interface IManifest
    {
        string Name { get; }
        string EntryDll { get; }
    }

    public enum LogLevel
    {
        Debug,
        Info
    }

    public static class Context
    {
        /// <summary>Set by the host.</summary>
        public static bool IsMainPlayer { get; set; }
    }
}

namespace StardewModdingAPI.Framework
{
    /// <summary>Does SMAPI's part for one mod: reads its manifest.json, loads its EntryDll, creates its Mod subclass, hands it a helper on that folder and calls Entry.</summary>
    public static class ModLoader
    {
        public static Mod Load(string folder, ModRegistry modRegistry)
        {
            var manifest = JsonSerializer.Deserialize<Manifest>(File.ReadAllText(Path.Combine(folder, "manifest.json")))!;
            var assembly = Assembly.LoadFrom(Path.Combine(folder, manifest.EntryDll));
            var mod = (Mod)Activator.CreateInstance(assembly.GetTypes().Single(type => type.IsSubclassOf(typeof(Mod))))!;
            mod.ModManifest = manifest;
            mod.Monitor = new Monitor(manifest.Name);
            mod.Helper = new ModHelper(folder, modRegistry);
            mod.Entry(mod.Helper);
            return mod;
        }
    }

    public class Manifest : IManifest
    {
        public string Name { get; set; } = "";
        public string EntryDll { get; set; } = "";
    }

    public class ModHelper : IModHelper
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true, PropertyNameCaseInsensitive = true };
        private readonly string configPath;

        public ModEvents Events { get; } = new();
        public ModRegistry ModRegistry { get; }

        public ModHelper(string directoryPath, ModRegistry modRegistry)
        {
            configPath = Path.Combine(directoryPath, "config.json");
            ModRegistry = modRegistry;
        }

        public TConfig ReadConfig<TConfig>() where TConfig : class, new()
        {
            if (!File.Exists(configPath))
                WriteConfig(new TConfig());
            return JsonSerializer.Deserialize<TConfig>(File.ReadAllText(configPath), JsonOptions)!;
        }

        public void WriteConfig<TConfig>(TConfig config) where TConfig : class, new()
        {
            File.WriteAllText(configPath, JsonSerializer.Serialize(config, JsonOptions));
        }
    }

    /// <summary>The other mods' APIs, by mod ID; a mod that isn't installed has none.</summary>
    public class ModRegistry
    {
        private readonly Dictionary<string, object> apis = new();

        public void Register(string uniqueId, object api) => apis[uniqueId] = api;

        public TInterface? GetApi<TInterface>(string uniqueId) where TInterface : class
            => apis.GetValueOrDefault(uniqueId) as TInterface;
    }

    /// <summary>Writes each line to the console with its level and the mod's name.</summary>
    public class Monitor : IMonitor
    {
        private readonly string source;

        public Monitor(string source) => this.source = source;

        public void Log(string message, LogLevel level)
            => Console.WriteLine($"[{DateTime.Now:HH:mm:ss} {level.ToString().ToUpper(),-5} {source}] {message}");
    }
}

namespace StardewModdingAPI.Events
{
    /// <summary>C# events that the host raises; ObjectListChanged comes after a change to Objects, never from inside it.</summary>
    public class ModEvents
    {
        public GameLoopEvents GameLoop { get; } = new();
        public WorldEvents World { get; } = new();
    }

    public class GameLoopEvents
    {
        public event EventHandler<GameLaunchedEventArgs>? GameLaunched;
        public event EventHandler<DayStartedEventArgs>? DayStarted;
        public event EventHandler<TimeChangedEventArgs>? TimeChanged;

        public void RaiseGameLaunched() => GameLaunched?.Invoke(this, new GameLaunchedEventArgs());
        public void RaiseDayStarted() => DayStarted?.Invoke(this, new DayStartedEventArgs());
        public void RaiseTimeChanged(int oldTime, int newTime) => TimeChanged?.Invoke(this, new TimeChangedEventArgs(oldTime, newTime));
    }

    public class WorldEvents
    {
        public event EventHandler<ObjectListChangedEventArgs>? ObjectListChanged;

        public void RaiseObjectListChanged(GameLocation location) => ObjectListChanged?.Invoke(this, new ObjectListChangedEventArgs(location));
    }

    public class GameLaunchedEventArgs : EventArgs { }

    public class DayStartedEventArgs : EventArgs { }

    public class TimeChangedEventArgs : EventArgs
    {
        public int OldTime { get; }
        public int NewTime { get; }

        public TimeChangedEventArgs(int oldTime, int newTime)
        {
            OldTime = oldTime;
            NewTime = newTime;
        }
    }

    public class ObjectListChangedEventArgs : EventArgs
    {
        public GameLocation Location { get; }

        public ObjectListChangedEventArgs(GameLocation location) => Location = location;
    }
}

// Stand-in for xTile, the game's map library: a map of layers of tiles with properties, which the
// host builds.
namespace xTile
{
    public class Map
    {
        public List<Layer> Layers { get; } = new();

        public Layer? GetLayer(string id) => Layers.FirstOrDefault(layer => layer.Id == id);
    }

    public class Layer
    {
        public string Id { get; }
        public Tile?[,] Tiles { get; }
        public int LayerWidth => Tiles.GetLength(0);
        public int LayerHeight => Tiles.GetLength(1);

        public Layer(string id, int width, int height)
        {
            Id = id;
            Tiles = new Tile?[width, height];
        }
    }

    public class Tile
    {
        public Dictionary<string, string> Properties { get; } = new();
    }
}

namespace xTile.Dimensions
{
    /// <summary>The game's viewport; nothing here reads it.</summary>
    public struct Rectangle { }
}

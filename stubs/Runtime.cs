// Stand-in for the Unity engine and TextMesh Pro, not the engine: time, scenes, attributes, sprites,
// colliders, audio, tilemaps and text, written from what the game's scripts call. Nothing is drawn,
// no physics runs and no sound is made.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Always true in this stub; in Unity it is false while the editor is not in play mode.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    public sealed class ExecuteAlways : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type requiredType;
        public RequireComponent(Type requiredType) { this.requiredType = requiredType; }
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public sealed class Texture2D : Object
    {
        private readonly Color[] _pixels;

        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        /// <summary>
        /// The format and mipChain arguments are ignored here, whereas Unity uses them to choose
        /// the texture's pixel layout and whether mipmaps exist.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;

        /// <summary>Nothing to upload: there is no GPU here.</summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// The pivot is dropped, so the renderer's bounds below are always centred on the
        /// transform's position; in Unity the pivot shifts a sprite's bounds.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
    }

    public sealed class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public string sortingLayerName = "Default";
        public int sortingOrder;

        /// <summary>World units: the sprite's size times the scale, centred on the position.</summary>
        public Bounds bounds => new Bounds(transform.position, sprite
            ? Vector3.Scale(new Vector3(sprite.rect.width, sprite.rect.height, 0f) * (1f / sprite.pixelsPerUnit), transform.lossyScale)
            : Vector3.zero);
    }

    public class Collider2D : Behaviour { }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public sealed class Collision2D
    {
        public Collision2D(Collider2D collider) { this.collider = collider; }

        public Collider2D collider { get; }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Makes no sound: it only keeps time, playing until the clip has run through at its pitch.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;

        private bool _playing;
        private float _startTime;

        public bool isPlaying => _playing && clip && (Time.time - _startTime) * Mathf.Abs(pitch) < clip.length;

        public void Play()
        {
            _playing = true;
            _startTime = Time.time;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        private static Scene _active;

        /// <summary>The host builds the scene's objects here.</summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => _active;

        /// <summary>
        /// Loads at once: root objects are destroyed and sceneLoaded fires before this returns,
        /// whereas Unity finishes a LoadScene in the next frame.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            foreach (var go in GameObject.All.ToArray())
                if (go.transform.parent == null) Object.DestroyNow(go);
            _active = new Scene { buildIndex = sceneBuildIndex };
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : Object { }

    public class Tile : TileBase { }

    public sealed class Tilemap : Behaviour
    {
        private readonly Dictionary<Vector3Int, TileBase> _tiles = new Dictionary<Vector3Int, TileBase>();
        private Vector3Int _min, _max;
        private bool _anyTileSet;

        /// <summary>Grows around every tile set, and shrinks only when all tiles are cleared.</summary>
        public BoundsInt cellBounds => !_anyTileSet
            ? default
            : new BoundsInt(_min.x, _min.y, _min.z, _max.x - _min.x + 1, _max.y - _min.y + 1, _max.z - _min.z + 1);

        /// <summary>Cells are 1 unit, with the grid at the origin.</summary>
        public Vector3Int WorldToCell(Vector3 position) =>
            new Vector3Int(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y), Mathf.FloorToInt(position.z));

        public TileBase GetTile(Vector3Int position) => _tiles.TryGetValue(position, out var tile) ? tile : null;

        private void SetTile(Vector3Int position, TileBase tile)
        {
            if (!tile)
            {
                _tiles.Remove(position);
                return;
            }
            if (!_anyTileSet) _min = _max = position;
            _anyTileSet = true;
            _min = new Vector3Int(Math.Min(_min.x, position.x), Math.Min(_min.y, position.y), Math.Min(_min.z, position.z));
            _max = new Vector3Int(Math.Max(_max.x, position.x), Math.Max(_max.y, position.y), Math.Max(_max.z, position.z));
            _tiles[position] = tile;
        }

        /// <summary>x fastest, then y, then z.</summary>
        public void SetTilesBlock(BoundsInt position, TileBase[] tileArray)
        {
            int i = 0;
            foreach (var cell in Cells(position)) SetTile(cell, tileArray[i++]);
        }

        public TileBase[] GetTilesBlock(BoundsInt bounds)
        {
            var tiles = new List<TileBase>();
            foreach (var cell in Cells(bounds)) tiles.Add(GetTile(cell));
            return tiles.ToArray();
        }

        public void ClearAllTiles()
        {
            _tiles.Clear();
            _anyTileSet = false;
        }

        private static IEnumerable<Vector3Int> Cells(BoundsInt b)
        {
            for (int z = b.position.z; z < b.position.z + b.size.z; z++)
                for (int y = b.position.y; y < b.position.y + b.size.y; y++)
                    for (int x = b.position.x; x < b.position.x + b.size.x; x++)
                        yield return new Vector3Int(x, y, z);
        }
    }
}

namespace TMPro
{
    public abstract class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
    }

    public sealed class TextMeshProUGUI : TMP_Text { }
}

// Stand-in for Jotunn's RenderManager, which photographs a prefab into an icon sprite. Nothing is
// drawn here: a render is a blank texture of the requested size wrapped in a sprite named after
// the prefab, kept per prefab when UseCache is set.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jotunn.Managers
{
    public partial class RenderManager
    {
        public static readonly Quaternion IsometricRotation = Quaternion.Euler(23f, 51f, 25.8f);

        private static RenderManager _instance;
        public static RenderManager Instance => _instance ??= new RenderManager();

        private readonly Dictionary<string, Sprite> _cache = new Dictionary<string, Sprite>();

        public partial class RenderRequest
        {
            public GameObject Target { get; }
            public Quaternion Rotation { get; set; } = Quaternion.identity;
            public int Width { get; set; } = 128;
            public int Height { get; set; } = 128;
            public float FieldOfView { get; set; } = 0.5f;
            public float DistanceMultiplier { get; set; } = 1f;
            public bool UseCache { get; set; }

            public RenderRequest(GameObject target)
            {
                Target = target;
            }
        }

        public Sprite Render(GameObject target, Quaternion rotation) => Render(new RenderRequest(target) { Rotation = rotation });

        public Sprite Render(RenderRequest request)
        {
            if (request?.Target == null) throw new ArgumentException("Nothing to render: the request has no target");
            string key = request.Target.name + "@" + request.Width + "x" + request.Height;
            if (request.UseCache && _cache.TryGetValue(key, out var cached) && cached != null) return cached;

            var texture = new Texture2D(request.Width, request.Height);
            var sprite = Sprite.Create(texture, new Rect(0f, 0f, request.Width, request.Height), new Vector2(0.5f, 0.5f));
            sprite.name = request.Target.name;
            if (request.UseCache) _cache[key] = sprite;
            return sprite;
        }
    }
}

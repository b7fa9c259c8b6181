/*
 * Holds cached references to one game object's transform, renderers, physics, animation, mesh,
 * particles and bounds behind get/set properties, and only renderer adds logic. It is a struct, so
 * setting a property on a copy, such as one returned from another property, changes only that
 * copy. Set values on the stored variable.
 */
using UnityEngine;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Game object cached information to throw into rendering components
	/// </summary>
    public struct GameObjectInfo
    {
        private Transform _transform;
        private GameObject _gameObject;
        private Transform[] _children;
        private MeshRenderer _meshRenderer;
        private Renderer _renderer;
        private Renderer[] _modelRenderers;
        private SkinnedMeshRenderer _skinnedRenderer;
        private Rigidbody _rigidBody;
        private Animation _animation;
        private MeshFilter _mesh;
        private Collider _collider;        
        private ParticleEmitter[] _particleEmitters;
        private ParticleSystem[] _particleSystems;
        private Bounds _bounds;
		private Transform _model;

        public Transform transform { get { return _transform; } set { _transform = value; } }
        public GameObject gameObject { get { return _gameObject; } set { _gameObject = value; } }
        public Transform[] children { get { return _children; } set { _children = value; } }
        public MeshRenderer meshRenderer { get { return _meshRenderer; } set { _meshRenderer = value; } }
        public Renderer renderer
        {
            get
            {
                // Prefers the mesh renderer, then the skinned renderer, and only then the value
                // set here; the setter writes only that last slot. Example: with a MeshRenderer
                // cached, assigning another Renderer still reads back the MeshRenderer.
                return (null != _meshRenderer ? meshRenderer : (null != _skinnedRenderer ? skinnedRenderer : _renderer));
            }
            set
            {
                _renderer = value;
            }
        }
        public Renderer[] modelRenderers { get { return _modelRenderers; } set { _modelRenderers = value; } }
        public SkinnedMeshRenderer skinnedRenderer { get { return _skinnedRenderer; } set { _skinnedRenderer = value; } }
        public Rigidbody rigidBody { get { return _rigidBody; } set { _rigidBody = value; } }
        public Animation animation { get { return _animation; } set { _animation = value; } }
        public MeshFilter mesh { get { return _mesh; } set { _mesh = value; } }
        public Collider collider { get { return _collider; } set { _collider = value; } }
        public ParticleEmitter[] particleEmitters { get { return _particleEmitters; } set { _particleEmitters = value; } }
        public ParticleSystem[] particleSystems { get { return _particleSystems; } set { _particleSystems = value; } }
        public Bounds bounds { get { return _bounds; } set { _bounds = value; } }
		public Transform model { get { return _model; } set { _model = value; } }
    }
}

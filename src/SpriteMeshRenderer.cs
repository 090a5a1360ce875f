/*
 * Draws a sprite through a MeshRenderer by rewriting the filter's shared mesh and the renderer's
 * material properties. Changing the sprite scales the mesh vertices by the ratio of the new
 * sprite's bounds to the old one's. It also remaps the mesh's first-seen UVs into the sprite's
 * rectangle in its texture, while texture and tint go through a MaterialPropertyBlock. The shared
 * mesh is edited in place, so every object using that mesh gets the new shape and UVs.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
[ExecuteInEditMode]
public class SpriteMeshRenderer : MonoBehaviour
{
	[SerializeField]
	private Sprite _sprite;

	[SerializeField]
	private Color _tint = Color.white;

	private MeshFilter _filter;

	private MeshRenderer _renderer;

	private Vector2[] _uvs;

	// The UVs each mesh had before any renderer remapped them, shared by the renderers that use it.
	private static readonly ConditionalWeakTable<Mesh, Vector2[]> _meshUvs = new ConditionalWeakTable<Mesh, Vector2[]>();
	
	public Sprite sprite
	{
		get { return _sprite; }
		set { SetSprite(value); }
	}
	
	public Color tint
	{
		get { return _tint; }
		set { SetColor(value); }
	}

	public int layerId
	{
		get 
		{ 
			// The renderer is fetched lazily, so sorting can be set before Start has run.
			if (_renderer == null) 
				_renderer = gameObject.GetComponent<MeshRenderer>();
			return _renderer.sortingLayerID; 
		}
		set 
		{ 
			if (_renderer == null) 
				_renderer = gameObject.GetComponent<MeshRenderer>();
			_renderer.sortingLayerID = value; 
		}
	}
	
	public int orderInLayer
	{
		get 
		{ 
			if (_renderer == null) 
				_renderer = gameObject.GetComponent<MeshRenderer>();
			return _renderer.sortingOrder; 
		}
		set 
		{ 
			if (_renderer == null) 
				_renderer = gameObject.GetComponent<MeshRenderer>();
			_renderer.sortingOrder = value; 
		}
	}

	void Start()
	{
		// Here the sprite is the serialized one, so SetSprite's scale works out to one and only
		// the UVs and material properties are applied.
		SetSprite(_sprite);
		SetColor(_tint);
	}

	void SetSprite(Sprite sprite)
	{
		if (sprite == null)
			return;

		if (_filter == null)
			_filter = gameObject.GetComponent<MeshFilter>();

		if (_filter.sharedMesh == null)
			Debug.LogError("This tile is INVISIBLE! Click here and DESTROY IT!", gameObject);

		if (_renderer == null)
			_renderer = gameObject.GetComponent<MeshRenderer>();
			

		// The mesh's UVs are cached on its first use by any renderer, so every later remap starts
		// from them and not from UVs already squeezed into an earlier atlas rectangle.
		if (_uvs == null)
			_uvs = _meshUvs.GetValue(_filter.sharedMesh, mesh => mesh.uv);

		Vector3 scale;

		// Scales by the ratio of new bounds to old; changing from a 2 × 1 sprite to a 4 × 1 one
		// doubles x and leaves y unchanged.
		if (_sprite != null)
			scale = new Vector3(sprite.bounds.size.x / _sprite.bounds.size.x, sprite.bounds.size.y / _sprite.bounds.size.y);
		else
			scale = Vector3.one;

		_sprite = sprite;

		_renderer.SetPropertyBlock(GetMaterialPropertyBlock());

		Vector3[] vertices = _filter.sharedMesh.vertices;

		for (int k = 0; k < vertices.Length; k++)
		{
			vertices[k].Scale(scale);
		}

		_filter.sharedMesh.vertices = vertices;
		
		// A 128 × 128 sprite at (256, 128) in a 1024 × 512 texture gives position (0.25, 0.25) and
		// size (0.125, 0.25), so a cached UV of (1, 1) maps to (0.375, 0.5).
		Rect texCoords = NormalizedRectInAtlas();
		Vector2[] uvs = new Vector2[_uvs.Length];

		for (int k = 0; k < vertices.Length; k++)
		{
			uvs[k] = Vector2.Scale(_uvs[k], texCoords.size) + texCoords.position;
		}

		_filter.sharedMesh.uv = uvs;
	}

	void SetColor(Color color)
	{
		if (_renderer == null)
			_renderer = gameObject.GetComponent<MeshRenderer>();

		_tint = color;

		_renderer.SetPropertyBlock(GetMaterialPropertyBlock());
	}

	MaterialPropertyBlock GetMaterialPropertyBlock()
	{
		var properties =  new MaterialPropertyBlock();
		// Reading the current block first keeps the renderer's other per-object properties while
		// _MainTex and _Color are overwritten.
		_renderer.GetPropertyBlock(properties);
		properties.SetTexture("_MainTex", _sprite.texture);
		properties.SetColor("_Color", _tint);
		return properties;
	}

	Rect NormalizedRectInAtlas()
	{
		var pixel = new Vector2(1f/_sprite.texture.width, 1f/_sprite.texture.height);

		return new Rect(
			Vector2.Scale(_sprite.textureRect.position, pixel),
			Vector2.Scale(_sprite.textureRect.size, pixel)
		);
	}
}

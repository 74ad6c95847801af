/*
 * A MonoBehaviour base class whose component properties find a component on first use and keep it
 * in a private field, so later reads skip GetComponent. Every property uses one pattern: if the
 * cached field tests false, fetch the component (from the base property for gameObject and
 * transform, otherwise GetComponent) and return the field.
 */
using UnityEngine;

public class LittleMissBehaviour : MonoBehaviour {
	
	private GameObject    _gameObject;
	/// <summary>
	/// These members share their names with Component's members and hide them, so the cached
	/// versions are used only through a reference typed as LittleMissBehaviour or a subclass.
	/// </summary>
	public  GameObject    gameObject	
	{ 
		// UnityEngine.Object's bool conversion is false for null and for destroyed objects, so a
		// missing component is looked up again on every read and null is returned.
		get{ if(!_gameObject) { _gameObject = base.gameObject; } return _gameObject;}	
	}
	
	private Transform    _transform;
	public  Transform    transform	
	{ 
		get{ if(!_transform) { _transform = base.transform; } return _transform;}	
	}
	
	private Renderer    _renderer;
	public  Renderer    renderer
	{ 
		get{ if(!_renderer) { _renderer = GetComponent<Renderer>(); } return _renderer;}	
	}
	
	private SpriteRenderer    _spriteRenderer;
	public  SpriteRenderer    spriteRenderer
	{ 
		// The cast yields null when the Renderer is some other type. This field is separate from
		// _renderer, so each property makes its own lookup.
		get{ if(!_spriteRenderer) { _spriteRenderer = GetComponent<Renderer>() as SpriteRenderer;} return _spriteRenderer;}	
	}
	
	private MeshFilter    _meshFilter;
	public  MeshFilter    meshFilter	
	{ 
		get{ if(!_meshFilter) { _meshFilter = GetComponent<MeshFilter>(); } return _meshFilter;}	
	}
	
	private Collider     _collider;
	public  Collider     collider	
	{ 
		get{ if(!_collider) { _collider = GetComponent<Collider>(); } return _collider;}	
	}
	private Collider2D    _collider2D;
	public  Collider2D    collider2D	
	{ 
		get{ if(!_collider2D) { _collider2D = GetComponent<Collider2D>(); } return _collider2D;}	
	}
	
	private GUITexture    _guiTexture;
	public  GUITexture    guiTexture
	{ 
		get{ if(!_guiTexture) { _guiTexture = GetComponent<GUITexture>(); } return _guiTexture;}	
	}
	
	private GUIText    _guiText;
	public  GUIText    guiText	
	{ 
		get{ if(!_guiText) { _guiText = GetComponent<GUIText>(); } return _guiText;}	
	}
	
	private ParticleSystem    _particleSystem;
	public  ParticleSystem    particleSystem	
	{ 
		get{ if(!_particleSystem) { _particleSystem = GetComponent<ParticleSystem>(); } return _particleSystem;}	
	}
	
	private AudioSource    _audio;
	public  AudioSource    audio	
	{ 
		get{ if(!_audio) { _audio = GetComponent<AudioSource>(); } return _audio;}	
	}
	
	private Camera    _camera;
	public  Camera    camera	
	{ 
		get{ if(!_camera) { _camera = GetComponent<Camera>(); } return _camera;}	
	}
	
	private UnityEngine.UI.Text    _text;
	public  UnityEngine.UI.Text    text	
	{ 
		get{ if(!_text) { _text = GetComponent<UnityEngine.UI.Text>(); } return _text;}	
	}
}

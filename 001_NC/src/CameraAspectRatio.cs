/*
 * Fits one camera's viewport rectangle to a target aspect ratio by adding bars at the sides or at
 * the top and bottom. Awake picks the camera (its own, else the main camera) and stores it and the
 * settings in static fields, then SetCamera computes the rect. Update calls SetCamera again
 * whenever the screen size or fullscreen flag changes. The static properties turn that rect into
 * pixel sizes, offsets and mouse positions, so they rely on Awake having stored a camera first.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraAspectRatio : MonoBehaviour
{
	static float wantedAspectRatio; 
	public float _wantedAspectRatio = 16f/9f;

	public bool landscapeModeOnly = true;
	/// <summary>
	/// Static copy of the inspector flag, read by the static SetCamera.
	/// </summary>
	static public bool _landscapeModeOnly = true;

	static Camera cam;

	void Awake()
	{
		_landscapeModeOnly = landscapeModeOnly;

		cam = GetComponent<Camera>();
		if( !cam ) cam = Camera.main;
		if( !cam ) return;

		wantedAspectRatio = _wantedAspectRatio;
		SetCamera();
	}

	int lastScreenHeight;
	int lastScreenWidth;
	bool lastfullscreen;
	void Update()
	{
		if( Screen.height != lastScreenHeight || Screen.width != lastScreenWidth || Screen.fullScreen != lastfullscreen )
		{
			lastScreenWidth = Screen.width;
			lastScreenHeight = Screen.height;
			lastfullscreen = Screen.fullScreen;
			SetCamera();
		}
	}

	static public void SetCamera()
	{
		float currentAspectRatio = 0;
		// Outside landscape orientations, a tall screen with landscape-only set is measured as
		// height over width, as if turned sideways.
		if( Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight )
			currentAspectRatio = (float)Screen.width / (float)Screen.height;
		else
			if( Screen.height > Screen.width && _landscapeModeOnly )
				currentAspectRatio = (float)Screen.height / (float)Screen.width;
			else currentAspectRatio = (float)Screen.width / (float)Screen.height;

		// A windowed screen whose ratio matches to two truncated decimals keeps the full viewport;
		// 1920x1080 and 16/9 both truncate to 1.77.
		if( !Screen.fullScreen && ((int)(currentAspectRatio * 100) / 100.0f) == ((int)(wantedAspectRatio * 100) / 100.0f) )
			cam.rect = new Rect( 0.0f, 0.0f, 1.0f, 1.0f ); // screen is already the right aspect ratio
		else if( currentAspectRatio > wantedAspectRatio )
		{
			// need to offset horizontally
			float scaleheight = 1.0f - ( wantedAspectRatio / currentAspectRatio );
			// A wider screen gets side bars: 2560x1080 (2.37) against 1.778 gives scaleheight
			// 0.25, so x is 0.125 and width is 0.75.
			cam.rect = new Rect( scaleheight / 2.0f, 0.0f, 1.0f - scaleheight, 1.0f );

		}
		else
		{
			// need to offset verically
			float scalewidth = 1.0f - ( currentAspectRatio / wantedAspectRatio );
			// A narrower screen gets top and bottom bars: 4:3 (1.333) against 1.778 gives 0.25, so
			// y is 0.125 and height is 0.75.
			cam.rect = new Rect( 0.0f, scalewidth / 2.0f, 1.0f, 1.0f - scalewidth );
		}
	}

	public static int ScreenHeight 
	{
		get { return (int)( Screen.height * cam.rect.height ); }
	}

	public static int ScreenWidth 
	{
		get { return (int)( Screen.width * cam.rect.width ); }
	}

	public static int XOffset 
	{
		get { return (int)( Screen.width * cam.rect.x ); }
	}

	public static int YOffset 
	{
		get { return (int)( Screen.height * cam.rect.y ); }
	}

	public static Rect ScreenRect
	{
		get { return new Rect( cam.rect.x * Screen.width, cam.rect.y * Screen.height, cam.rect.width * Screen.width, cam.rect.height * Screen.height ); }
	}

	public static Vector3 MousePosition 
	{
		get 
		{ 
			Vector3 temp = Input.mousePosition;
			temp.y -= (int)( cam.rect.y * Screen.height );
			temp.x -= (int)( cam.rect.x * Screen.width );
	
			return temp;
		}
	}

	public static Vector2 GuiMousePosition 
	{
		get { 
			Vector2 temp = Event.current.mousePosition;
			temp.y = Mathf.Clamp( temp.y, cam.rect.y * Screen.height, cam.rect.y * Screen.height + cam.rect.height * Screen.height );
			temp.x = Mathf.Clamp( temp.x, cam.rect.x * Screen.width, cam.rect.x * Screen.width + cam.rect.width * Screen.width );
			return temp;
		}
	}
}

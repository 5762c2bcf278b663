/*
 * Drives a single on-screen cursor that follows the position from the input actions and lets 3D
 * objects react to it. Each visible frame it moves to that position. While raycasting is unlocked,
 * it casts a ray from each usable camera to find the nearest collider carrying an
 * ICursorEventHandler. It then sends enter, exit, stay, down, up and pressed calls as focus and
 * the validate button change. LockCursor keeps the current handler but stops picking new ones. The
 * camera list is rebuilt on start and on every scene load or unload, and a fill tween shows
 * hold-to-confirm progress.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using NC.Inputs;
using NC.Music;
using UnityEngine.SceneManagement;
using System.Linq;

namespace NC.UI
{
    public class CursorBehaviour : MonoBehaviour
    {
        [SerializeField] private Image _img_regular = null;
        [SerializeField] private Image _img_focused = null;
        [SerializeField] private Image _img_loading = null;
        [SerializeField] private GameObject _group_loader = null;
        [SerializeField] private List<Camera> _cameras = null;
        [SerializeField] private GameObject _pulse_prefab = null;

        private Sequence _loading_tween_seq = null;
        private ICursorEventHandler _current_focused_handler = null;

        public static CursorBehaviour instance { get; private set; }
        public bool is_locked => !_is_raycast_active;
        public bool is_visible => _show;


        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            } else 
            {
                // Only this component is destroyed, not its GameObject, so the first instance to
                // wake stays the single shared one.
                Destroy(this);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            if (_group_loader != null)
            {
                _group_loader.SetActive(false);
            }
            ChangeCursorType(ECursorType.regular);
            _current_focused_handler = null;
            RefreshCameraList();
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            // Confining and hiding the system cursor leaves this object as the only visible
            // pointer; OnDestroy releases the confinement.
            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = false;
        }

        private void OnSceneUnloaded(Scene arg0)
        {
            RefreshCameraList();
        }

        private void OnSceneLoaded(Scene arg0, LoadSceneMode arg1)
        {
            RefreshCameraList();
        }

        private void OnDestroy()
        {
            Cursor.lockState = CursorLockMode.None;
        }

        void RefreshCameraList()
        {
            // Rebuilt from scratch each time, so the list reflects the cameras found after the
            // scene change.
            _cameras = new List<Camera>(FindObjectsOfType<Camera>());
        }

        // Update is called once per frame
        void Update()
        {
            if (_show == true)
            {
                if (InputManager.instance == null ) { return; }
                InputActionSet actions = InputManager.instance.Actions;

                UpdateCursorPosition();

                // The position still updates with no cameras; only focus handling is skipped.
                if (_cameras == null || _cameras.Count == 0) { return; }

                if (_is_raycast_active == true)
                {
                    // Get focused handler
                    ICursorEventHandler focused_handler = null;
                    // Cameras are tried in list order and the loop stops at the first one that
                    // yields a handler, so an earlier camera wins over a later one with a closer
                    // hit.
                    for (int i = 0; i < _cameras.Count && focused_handler == null; i++)
                    {
                        // Skips disabled cameras, cameras with zero-height viewports and cameras
                        // that render no layers.
                        if (_cameras[i].enabled == false || _cameras[i].pixelRect.height <= 0 || _cameras[i].rect.height <= 0 || _cameras[i].cullingMask == 0) { continue; }

                        Vector2 mousePos = actions.GetPosition();
                        Vector2 vpPos = _cameras[i].ScreenToViewportPoint(mousePos);
                        // A viewport coordinate outside 0..1 means the pointer lies outside this
                        // camera's area; a camera covering the left half gives x above 1 for a
                        // pointer on the right half.
                        if (vpPos.x < 0f || vpPos.x > 1f || vpPos.y < 0f || vpPos.y > 1f) { continue; }
                        Ray ray = _cameras[i].ScreenPointToRay(mousePos);
                        // Keeps at most 12 hits per ray, up to 1000 units, using the camera's
                        // culling mask as the layer mask.
                        RaycastHit[] hits = new RaycastHit[12];
                        int hit_count = Physics.RaycastNonAlloc(ray, hits, 1000f, _cameras[i].cullingMask);
                        Debug.DrawRay(ray.origin, ray.direction, Color.yellow);
                        int cursor_hit = -1;
                        float distance_between_hit = -1f;

                        for (int j = 0; j < hit_count; j++)
                        {
                            if (hits[j].collider.GetComponent<ICursorEventHandler>() != null)
                            {
                                // Distance is measured to the hit object's transform position, not
                                // to the hit point; hits whose transforms are 5 and 8 units away
                                // pick the 5-unit one.
                                float distance = Vector3.Distance(hits[j].transform.position, _cameras[i].transform.position);
                                if (cursor_hit == -1 || distance < distance_between_hit)
                                {
                                    distance_between_hit = distance;
                                    cursor_hit = j;
                                }
                            }
                        }

                        if (cursor_hit != -1)
                        {
                            focused_handler = hits[cursor_hit].collider.GetComponent<ICursorEventHandler>();
                        }
                        
                    }

                    // Check if focused handler changed
                    if (_current_focused_handler != focused_handler)
                    {
                        // Clear last focused handler
                        if (_current_focused_handler != null && _current_focused_handler.GetGameObject() != null)
                        {
                            _current_focused_handler.OnCursorExit();
                            ChangeCursorType(ECursorType.regular);
                        }

                        _current_focused_handler = focused_handler;

                        // Mark new focused handler
                        if (_current_focused_handler != null)
                        {
                            _current_focused_handler.OnCursorEnter();
                            // The cursor image follows the cursor type the newly focused handler
                            // asks for.
                            ChangeCursorType(_current_focused_handler.GetCursorType());
                        }

                    } else 
                    {
                        if (_current_focused_handler != null)
                        {
                            _current_focused_handler.OnCursorStay();
                        }
                    }

                    // Check for input on focused handler
                    if (_current_focused_handler != null)
                    {
                        // Down, up and pressed are checked separately, so in the frame the button
                        // goes down a handler can receive both OnCursorDown and OnCursorPressed.
                        if (actions.validate.WasPressed)
                        {
                            _current_focused_handler.OnCursorDown();
                        }

                        if (actions.validate.WasReleased)
                        {
                            _current_focused_handler.OnCursorUp();
                        }

                        if (actions.validate.IsPressed)
                        {
                            _current_focused_handler.OnCursorPressed();
                        }
                    } 
                    else 
                    {
                        if (actions.validate.WasReleased)
                        {
                            UnlockCursor();
                        }
                    }
                } 
                else 
                {
                    // While locked no raycast runs. The held handler only hears the release, or,
                    // if its object has been destroyed, the release unlocks the cursor. With no
                    // held handler, only an explicit UnlockCursor ends the lock.
                    if (_current_focused_handler != null)
                    {
                        if (_current_focused_handler.GetGameObject() != null)
                        {
                            if (actions.validate.WasReleased)
                            {
                                _current_focused_handler.OnCursorUp();
                            }
                        } 
                        else 
                        {
                            if (actions.validate.WasReleased)
                            {
                                UnlockCursor();
                            }
                        }
                    }
                }
            } 
            else 
            {
                if (_img_focused.enabled || _img_regular.enabled)
                {
                    HideCursor();
                }
            }
        }

        public void ChangeCursorType(ECursorType new_cursor_type)
        {
            // Each image is enabled only for its own type, so hidden, or any other type, turns
            // both images off.
            _img_focused.enabled = new_cursor_type == ECursorType.focused && new_cursor_type != ECursorType.hidden;
            _img_regular.enabled = new_cursor_type == ECursorType.regular && new_cursor_type != ECursorType.hidden;
        }

        private void HoldingComplete()
        {
            ClearLoading();

            if (MusicManager.instance != null)
            {
                MusicManager.instance.PlayOneShot("on_click");
            } 
            else 
            {
                Debug.LogError("Music Manager is null");
            }
        }

        /// <summary>
        /// A call made while a fill is running is ignored, callback included. Otherwise the image
        /// fills over the duration, then HoldingComplete hides the loader and plays the click, then
        /// the caller's callback runs.
        /// </summary>
        public void StartFillLoading(float duration, TweenCallback OnComplete)
        {
            if (_loading_tween_seq == null)
            {
                if (_group_loader != null)
                {
                    _group_loader.SetActive(true);
                }

                _loading_tween_seq = DOTween.Sequence();
                _loading_tween_seq.Append(_img_loading.DOFillAmount(1f, duration).SetEase(Ease.Linear));
                _loading_tween_seq.AppendCallback(HoldingComplete);
                if (OnComplete != null)
                {
                    _loading_tween_seq.AppendCallback(OnComplete);
                }
            }
        }

        public void ClearLoading()
        {
            if (_group_loader != null)
            {
                _group_loader.SetActive(false);
            }
            // Resetting the fill and dropping the sequence lets the next StartFillLoading begin a
            // new fill.
            _img_loading.fillAmount = 0f;
            _loading_tween_seq.Kill();
            _loading_tween_seq = null;
        }

        bool _is_raycast_active = true;
        public void LockCursor()
        {
            _is_raycast_active = false;
        }

        public void UnlockCursor()
        {
            _is_raycast_active = true;
        }

        bool _show = true;
        public void HideCursor()
        {
            if (_show == true)
            {
                // Hiding parks the pointer off screen at (-128, -128) and turns friction off
                // before both images are hidden.
                InputManager.instance.Actions.ForcePositionTo(new Vector2(-128, -128));
                InputManager.instance.Actions.SetFriction(false);
                UpdateCursorPosition();
                ChangeCursorType(ECursorType.hidden);
                _show = false;
            }
        }

        public void ShowCursor()
        {
            if (_show == false)
            {
                
                // Showing recentres the pointer, for example at (960, 540) on a 1920x1080 screen.
                InputManager.instance.Actions.ForcePositionTo(new Vector2((float)Screen.width / 2, (float)Screen.height / 2));
                ChangeCursorType(ECursorType.regular);
                _show = true;
            }
        }

        public void InstantiatePulseCursor()
        {
            // The pulse is spawned under the cursor's parent at the cursor's current position and
            // is not tracked afterwards.
            GameObject go = Instantiate<GameObject>(_pulse_prefab, transform.parent);
            go.transform.position = transform.position;
        }

        private void UpdateCursorPosition()
        {
            InputActionSet actions = InputManager.instance.Actions;
            transform.position = actions.GetPosition();
        }

        public bool IsVisible { get { return _show; } }
    }
}

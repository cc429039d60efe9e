/*
 * Draws tutorial attention to named scene objects and routes input to a single target while the
 * highlight overlay is shown. A highlight notification lazily builds the overlay view and, per
 * target type, moves objects to the highlight layer, raises their canvas sorting or points their
 * canvas at the overlay camera, saving prior settings in a shared list. A clear notification
 * replays that list to restore them and hides the overlay. A wait-for-input notification stores
 * one RectTransform, and pointer events caught by the overlay reach its handlers only inside its
 * rectangle. SetMainCamera belongs before the first highlight, as the view receives the camera
 * once.
 */
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using UnityEngine;
using UnityEngine.EventSystems;


namespace Goth
{
	public sealed class ObjectHighlightService : Service
	{
		/// <summary>
		/// Parsed from each entry of the notification's Objects list. Name and Type are required,
		/// and Multiple defaults to false. Serialize only logs an error, so definitions are
		/// read-only input.
		/// </summary>
		class HighlightDefinition : ISerializable
		{
			const string k_keyObjectName = "Name";
			const string k_keyObjectType = "Type";
			const string k_keyMultiple = "Multiple";


			public string m_objectName { get; private set; }
            public HighlightTargetType m_objectType { get; private set; }
            public bool m_highlightMultiple { get; private set; }


			public HighlightDefinition()
			{

			}


            public object Serialize()
            {
                Debug.LogError("HighlightDefinition should not be serialized");

                return null;
            }


            public void Deserialize(object data)
            {
                var asDictionary = JsonWrapper.AsDictionary(data);

                m_objectName = JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(asDictionary, k_keyObjectName));
                m_objectType = JsonWrapper.AsEnum<HighlightTargetType>(JsonWrapper.GetValueOrAssert(asDictionary, k_keyObjectType));
                m_highlightMultiple = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(asDictionary, k_keyMultiple, false));
            }
		} // End class HighlightDefinition


		/// <summary>
		/// Per-target record of the state a highlight overwrites, so the clear pass can put it
		/// back; which fields are filled depends on the target type.
		/// </summary>
		struct HighlightData
		{
			public string m_targetName;
			public GameObject m_targetObject;
			public HighlightTargetType m_targetType;


			public int m_defaultLayer;


			/// <summary>
			/// True when the highlight added the Canvas itself, so unhighlighting destroys it
			/// instead of restoring sorting values.
			/// </summary>
			public bool m_addedNewCanvas;

			public int m_defaultSortingOrder;
			public bool m_didOverrideSorting;

			public Camera m_defaultCamera;
		} // End struct HighlightData


		enum HighlightTargetType
		{
			None,
			Mesh,
			UI,
			UICamera,
			Sprite,
			Custom
		} // End enum HighlightTargetType

		const string k_keyObjects = "Objects";

		const string k_prefabPath = "Prefabs/ObjectHighlighting";


		/// <summary>
		/// Forced onto highlighted UI canvases together with override sorting, so they sort above
		/// canvases using lower orders.
		/// </summary>
		const int k_targetUISortingOrder = 30000;

		const string k_customNameJumpButton = "JumpButton";
		const string k_customNameShootButton = "ShootButton";

		NotificationService m_notificationService;

		GameObject m_serviceObject;

		ObjectHighlightView m_view;

		Camera m_mainCamera;

		RectTransform m_targetInputObject;

		/// <summary>
		/// Accumulates across highlight notifications and is emptied only by the clear handler.
		/// </summary>
		List<HighlightData> m_highlightedObjects = new List<HighlightData>();


		public ObjectHighlightService()
		{
		}


		/// <summary>
		/// Subscribes the three handlers; none of the highlight or input behaviour runs until these
		/// notifications arrive.
		/// </summary>
		public override void OnCompleteInitialisation()
		{
            m_notificationService = GlobalDirector.Service<NotificationService>();
            m_notificationService.AddObserver(GothNotifications.k_highlightObjects, TriggerHighlightObjects);
            m_notificationService.AddObserver(GothNotifications.k_highlightClear, TriggerHighlightClear);
            m_notificationService.AddObserver(GothNotifications.k_tutorialWaitForInput, TriggerWaitForInput);
		}


		public void SetMainCamera(Camera targetCamera)
		{
			m_mainCamera = targetCamera;
		}


		void TriggerHighlightObjects(Notification notification)
		{
			Refresh();

			// The overlay is shown before the data is checked, so a request without Objects still
			// leaves it active.
			m_view.SetActive(true);

			if (!notification.m_data.ContainsKey(k_keyObjects))
			{
				Debug.LogErrorFormat("No objects specified to highlight");

				return;
			}

			var highlights = JsonWrapper.AsListOfSerializables<HighlightDefinition>(notification.m_data[k_keyObjects]);

			foreach (var highlight in highlights)
			{
				// Custom entries bypass name lookup and map to fixed scene objects inside
				// HighlightCustom.
				if (highlight.m_objectType == HighlightTargetType.Custom)
				{
					HighlightCustom(highlight);
					
					continue;
				}

				if (!highlight.m_highlightMultiple)
				{
					var asGameObject = GameObject.Find(highlight.m_objectName);
					if (asGameObject == null)
					{
						Debug.LogErrorFormat("Failed to find object to highlight: {0}", highlight.m_objectName);

						continue;
					}

					HighlightObject(highlight, highlight.m_objectName, asGameObject);
				}
				else
				{
					// With Multiple set, every active object is scanned and each one whose name
					// equals the entry exactly is highlighted, since GameObject.Find returns only
					// the first match.
					var gameObjects = GameObject.FindObjectsOfType<GameObject>();
					if (gameObjects == null || gameObjects.Length == 0)
					{
						Debug.LogErrorFormat("Failed to find object to highlight: {0}", highlight.m_objectName);

						continue;
					}

					foreach (var gameObject in gameObjects)
					{
						if (gameObject.name.Equals(highlight.m_objectName))
						{
							HighlightObject(highlight, highlight.m_objectName, gameObject);
						}
					}
				}
			}
		}


		void TriggerHighlightClear(Notification notification)
		{
			foreach (var highlightData in m_highlightedObjects)
			{
				if (highlightData.m_targetType == HighlightTargetType.Custom)
				{
					UnhighlightCustom(highlightData);

					continue;
				}

				UnhighlightObject(highlightData);
			}

			// Clearing the list after restoring lets a later highlight request start from an empty
			// record.
			m_highlightedObjects.Clear();

			m_view.SetActive(false);
		}


		void TriggerWaitForInput(Notification notification)
		{
			// Only one input target is held at a time, and it is reset once the target is pressed,
			// so a later request is refused only while one is still set.
			if (m_targetInputObject != null)
			{
				Debug.LogError("Already waiting for input from a target object");
				
				return;
			}

			if (!notification.m_data.ContainsKey("InputObject"))
			{
				Debug.LogErrorFormat("No data found for key: {0}", "InputObject");

				return;
			}

    		// The value is a scene object name resolved with GameObject.Find, which only finds
    		// active objects.
    		var asString = JsonWrapper.AsString(notification.m_data["InputObject"]);

			var targetGameObject = GameObject.Find(asString);
			if (targetGameObject == null)
			{
				Debug.LogErrorFormat("Failed to find input object: {0}", asString);

				return;
			}

			var asRectTransform = targetGameObject.transform as RectTransform;
			if (asRectTransform == null)
			{
				Debug.LogErrorFormat(targetGameObject, "Failed to get RectTransform from object: {0}", asString);

				return;
			}

			m_targetInputObject = asRectTransform;
		}


		void Refresh()
		{
			if (m_serviceObject == null)
			{
				// Built on the first highlight and reused afterwards; the pointer callbacks are
				// attached only here, so they are subscribed once.
				m_serviceObject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPath);

				m_view = m_serviceObject.GetComponentOrAssert<ObjectHighlightView>();

				// The view keeps the camera that is current at this moment; a later SetMainCamera
				// changes only the field used by hit testing.
				m_view.Initialise(m_mainCamera);

				m_view.InputCapture.PointerUp += OnPointerUp;
				m_view.InputCapture.PointerDown += OnPointerDown;
				m_view.InputCapture.PointerClick += OnPointerClick;
			}
		}


		void HighlightMesh(HighlightDefinition highlightDefinition, string objectName, GameObject targetParentObject)
		{
			// Only the first MeshRenderer under the object is moved to the highlight layer, and
			// only that child's layer is recorded for restoring.
			var meshRenderer = targetParentObject.GetComponentInChildren<MeshRenderer>();
			if (meshRenderer == null)
			{
				Debug.LogErrorFormat("Failed to get mesh renderer on the target highlight object: {0}", highlightDefinition.m_objectName);

				return;
			}

			var targetObject = meshRenderer.gameObject;
			
			m_highlightedObjects.Add(new HighlightData()
			{
				m_targetName = objectName,
				m_targetObject = targetObject,
				m_targetType = highlightDefinition.m_objectType,
				m_defaultLayer = targetObject.layer
			});

			targetObject.layer = GothIdentifiers.k_layerObjectHighlight;
		}


		void HighlightUI(HighlightDefinition highlightDefinition, string objectName, GameObject targetParentObject)
		{
			var highlightData = new HighlightData()
			{
				m_targetName = objectName,
				m_targetObject = targetParentObject,
				m_targetType = highlightDefinition.m_objectType
			};

			Canvas canvas = null;
			canvas = targetParentObject.GetComponent<Canvas>();
			if (canvas == null)
			{
				// A new Canvas on a nested UI object only sorts independently once override
				// sorting is on.
				canvas = targetParentObject.AddComponent<Canvas>();
				canvas.overrideSorting = true;

				highlightData.m_addedNewCanvas = true;
			}
			else
			{
				highlightData.m_addedNewCanvas = false;
				// An existing canvas has its settings saved so they can be restored later, then
				// overrides sorting like a new one.
				highlightData.m_didOverrideSorting = canvas.overrideSorting;
				highlightData.m_defaultSortingOrder = canvas.sortingOrder;
				canvas.overrideSorting = true;
			}

			canvas.sortingOrder = k_targetUISortingOrder;

			m_highlightedObjects.Add(highlightData);
		}


		void HighlightUICamera(HighlightDefinition highlightDefinition, string objectName, GameObject targetParentObject)
		{
			var highlightData = new HighlightData()
			{
				m_targetName = objectName,
				m_targetObject = targetParentObject,
				m_targetType = highlightDefinition.m_objectType,
				m_defaultLayer = targetParentObject.layer
			};

			// Read before any Canvas is added to the target, so an added component is never the
			// one whose camera gets saved and swapped for the overlay's highlight camera.
			var canvas = targetParentObject.GetComponentInParent<Canvas>();
			highlightData.m_defaultCamera = canvas.worldCamera;	
				
			canvas.worldCamera = m_view.HighlightCamera;

			targetParentObject.layer = GothIdentifiers.k_layerObjectHighlight;

			Canvas targetCanvas = null;
			targetCanvas = targetParentObject.GetComponent<Canvas>();
			if (targetCanvas == null)
			{
				targetCanvas = targetParentObject.AddComponent<Canvas>();

				highlightData.m_addedNewCanvas = true;
			}
			else
			{
				highlightData.m_addedNewCanvas = false;
			}

			m_highlightedObjects.Add(highlightData);
		}


		void HighlightSprite(HighlightDefinition highlightDefinition, string objectName, GameObject targetParentObject)
		{
			// Every SpriteRenderer under the object gets its own record, so each child's original
			// layer is restored separately.
			var spriteRenderers = targetParentObject.GetComponentsInChildren<SpriteRenderer>();
			if (spriteRenderers.Length == 0)
			{
				Debug.LogErrorFormat("Failed to get sprite renderer on the target highlight object: {0}", highlightDefinition.m_objectName);

				return;
			}

			foreach (var spriteRenderer in spriteRenderers)
			{
				var highlightData = new HighlightData()
				{
					m_targetName = objectName,
					m_targetType = highlightDefinition.m_objectType,
					m_targetObject = spriteRenderer.gameObject,
					m_defaultLayer = spriteRenderer.gameObject.layer
				};

				spriteRenderer.gameObject.layer = GothIdentifiers.k_layerObjectHighlight;

				m_highlightedObjects.Add(highlightData);
			}
		}


		void HighlightCustom(HighlightDefinition highlightDefinition)
		{
			// The check below passes whenever the input manager reports a mobile device or mobile
			// mode is forced.
			switch (highlightDefinition.m_objectName)
			{
				case k_customNameJumpButton:
				{
					// When the device check fails, the button is not highlighted and nothing is
					// recorded for it.
					var inputManger = MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.InputManager>.Instance;
					var shouldHighlight = inputManger.ForcedMode == MoreMountains.CorgiEngine.InputManager.InputForcedMode.Mobile || inputManger.IsMobile;
					if (shouldHighlight)
					{
						var gameObject = GameObject.Find("JumpButtonImage");

						// The record stores the custom name rather than the image's name, so
						// UnhighlightCustom can recognise it.
						HighlightUI(highlightDefinition, highlightDefinition.m_objectName, gameObject);
					}
				}
				break;
				
				case k_customNameShootButton:
				{
					var inputManger = MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.InputManager>.Instance;
					var shouldHighlight = inputManger.ForcedMode == MoreMountains.CorgiEngine.InputManager.InputForcedMode.Mobile || inputManger.IsMobile;
					if (shouldHighlight)
					{
						var gameObject = GameObject.Find("ShootButtonImage");

						HighlightUI(highlightDefinition, highlightDefinition.m_objectName, gameObject);
					}
				}
				break;
				
				default:
					Debug.LogErrorFormat("Unhandled custom object highlight name: {0}", highlightDefinition.m_objectName);
				break;
			}
		}


		bool IsPointerOverTarget(Vector2 pointerPosition)
		{
			if (m_targetInputObject == null)
			{
				return false;
			}

			var returnValue = false;

            Vector2 localPoint;
			// Converts the screen point into the target's local space using the main camera, then
			// tests the rect. For a 200 by 100 rect with a centred pivot, a local point of (50,
			// 20) is inside and (120, 0) is not.
			var canConvert = RectTransformUtility.ScreenPointToLocalPointInRectangle(m_targetInputObject, pointerPosition, m_mainCamera, out localPoint);
			if (canConvert)
			{
			    returnValue = m_targetInputObject.rect.Contains(localPoint);
			}

			return returnValue;
		}


		void OnPointerClick(PointerEventData eventData)
		{
			if (IsPointerOverTarget(eventData.position))
			{
				// The tutorial is told of the input before the click is replayed on the target and
				// its children. The target is then released, so a new wait can be set.
				m_notificationService.PostNotification(GothNotifications.k_tutorialInputReceived);

				var clickHandlers = m_targetInputObject.gameObject.GetComponentsInChildren<IPointerClickHandler>();
				foreach (var clickHandler in clickHandlers)
				{
					clickHandler.OnPointerClick(eventData);
				}

				m_targetInputObject = null;
			}
		}


		void OnPointerDown(PointerEventData eventData)
		{
			if (IsPointerOverTarget(eventData.position))
			{
				// Down and up events are forwarded the same way but leave the target set; only a
				// click releases it.
				var downHandlers = m_targetInputObject.gameObject.GetComponentsInChildren<IPointerDownHandler>();
				foreach (var downHandler in downHandlers)
				{
					downHandler.OnPointerDown(eventData);
				}
			}
		}


		void OnPointerUp(PointerEventData eventData)
		{
			if (IsPointerOverTarget(eventData.position))
			{
				var upHandlers = m_targetInputObject.gameObject.GetComponentsInChildren<IPointerUpHandler>();
				foreach (var upHandler in upHandlers)
				{
					upHandler.OnPointerUp(eventData);
				}
			}
		}


		void UnhighlightObject(HighlightData data)
		{
			switch (data.m_targetType)
			{
				case HighlightTargetType.Mesh:
				case HighlightTargetType.Sprite:
					data.m_targetObject.layer = data.m_defaultLayer;
					break;

				case HighlightTargetType.UI:
				{
					// A canvas the highlight added is removed; otherwise the saved override flag
					// and sorting order are put back.
					var canvas = data.m_targetObject.GetComponentOrAssert<Canvas>();
					if (canvas != null)
					{
						if (data.m_addedNewCanvas)
						{
							GameObject.Destroy(canvas);
						}
						else
						{
							canvas.overrideSorting = data.m_didOverrideSorting;
							canvas.sortingOrder = data.m_defaultSortingOrder;
						}
					}
				}
				break;

                case HighlightTargetType.UICamera:
                {
					data.m_targetObject.layer = data.m_defaultLayer;

					var canvas = data.m_targetObject.GetComponentOrAssert<Canvas>();
					if (data.m_addedNewCanvas)
					{
						// DestroyImmediate is needed because Destroy is deferred to the end of the
						// frame. GetComponentInParent also checks the object itself, so the call
						// below would otherwise still find the added canvas.
						GameObject.DestroyImmediate(canvas);
					}

					var parentCanvas = data.m_targetObject.GetComponentInParent<Canvas>();
					if (parentCanvas == null)
					{
						Debug.LogErrorFormat("Failed to find canvas in parent");
					}
					else
					{
						parentCanvas.worldCamera = data.m_defaultCamera;
					}
                }
                break;

				default:
					Debug.LogErrorFormat("Unhandled highlight target type to revert: {0}", data.m_targetType);
				break;
			}
		}


		void UnhighlightCustom(HighlightData data)
		{
			switch (data.m_targetName)
			{
				case k_customNameJumpButton:
				{
					// Custom buttons were highlighted through HighlightUI, so the record is
					// reverted as UI; the change is made on the struct copy, not the stored entry.
					data.m_targetType = HighlightTargetType.UI;

					UnhighlightObject(data);
				}
				break;
				
				case k_customNameShootButton:
				{
					data.m_targetType = HighlightTargetType.UI;

					UnhighlightObject(data);
				}
				break;

				default:
					Debug.LogErrorFormat("Unhandled custom object to unhighlight: {0}", data.m_targetName);
				break;
			}
		}


		void HighlightObject(HighlightDefinition highlightDefinition, string objectName, GameObject gameObject)
		{
			// Custom is handled before this switch, so only the four object types reach their
			// handlers here.
			switch (highlightDefinition.m_objectType)
            {
                case HighlightTargetType.Mesh:
                    HighlightMesh(highlightDefinition, objectName, gameObject);
                    break;

                case HighlightTargetType.UI:
                    HighlightUI(highlightDefinition, objectName, gameObject);
                    break;

                case HighlightTargetType.UICamera:
                    HighlightUICamera(highlightDefinition, objectName, gameObject);
                    break;

                case HighlightTargetType.Sprite:
                    HighlightSprite(highlightDefinition, objectName, gameObject);
                    break;

                default:
                    Debug.LogErrorFormat("Unhandled highlight object type: {0}", highlightDefinition.m_objectType);
                    break;
			}
		}
	}
}

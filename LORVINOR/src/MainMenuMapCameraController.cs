using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using LORVINOR.Base;
using FENREREN.Core.Analytics;

public class MainMenuMapCameraController : MonoBehaviour {
	private float speed = 30f;
	private bool moveRight = true;
	
	private Vector3 originalCameraPos;
	private Vector3 originalCameraRot;
	
	private Vector3 subMapCameraPos = Vector3.zero;
	
	private Vector3 MainMapOriginalCameraPos;
	private Vector3 MainMapLevelCameraPos;
	private Vector3 MainMapCameraRot;
	
	public GameObject mainMenuRelatedObjectContainer;
	public GameObject mainLevelRelatedObjectContainer;
	public GameObject subLevelRelatedObjectContainer;
	
	public int currentMainLevel;
	public int currentSubLevel;
	
	GameObject mainLevelMap;
	GameObject subLevelMap;
	//different size compatible outer boundary
	public float menuOuterLeftOffset = 150f;
	public float menuOuterRightOffset = 150f;
	public float menuOuterTopOffset = 300f;
	public float menuOuterBottomOffset = 100f;
	
	public float outerLeftOffset = 10f;
	public float outerRightOffset = 1011f;
	public float outerTopOffset = 500f;
	public float outerBottomOffset = 100f;

	public Vector3 startingCameraPos = new Vector3 (420, 489f, -1197f);
	public Vector3 startingCameraRot = new Vector3 (5f, 0f, 0f);
	
	public GameObject closeButton;
	
	private bool shouldKeepTrackDragging = true;
	
	//MainMap target position
	public Vector3 mainMapCameraPosition;
	public Vector3 mainMapCameraRotation;
	
	private SCENE_TRANSITION_TYPE sceneTransitionType;
	private float fadeOutTime;
	private float fadeInTime;
	private Vector3 cameraTargetPosition;
	
	public MENULOADTYPE menuLoadType;
	
	private bool enableMouseMove;
	private bool cameraDragging;
	private Vector3 dragOrigin;
	
	private GameObject aGamePreviewObject;
	public GameObject aGamePreviewObjectPrefab;
	
	public Animation titleAnimation;
	public GameObject titleObjects;
	
	public GameObject uIOjbects;
	public GameObject buttonOjbects;
	public GameObject settingButton;
	public GameObject mainMapCubesObject;
	
	public GameObject homeButton;
	
	public bool isShowingWorldMap;
	public bool isCameraMovingToTarget;
	
	public float perspectiveZoomSpeed = .3f;
	public float orthoZoomSpeed = .5f;
	public float minZoomLevel = 37.4f;
	public float maxZoomLevel = 100f;

	private float zoomBackTimer = 1f;
	private bool shouldBackToOriginalZoom = false;

	private bool didZoomChanged = false;

	public GameObject regionIconContainer;

	#region Story Animation
	public Animation landAnimation;
	public GameObject pveMapObj;
	public Vector3 pveObjPosition;
	public GameObject pvpMapObj;
	public Vector3 pvpObjPosition;
	public TutorialLoadingScript mTutorialLoadingScript;
	#endregion Story Animation

	private bool isFromTutorial;
	
	private Vector3 movingDistance = Vector3.zero;
	private Vector3 edgeTouchPosition = Vector3.zero;
	private bool reachedToEdge = false;

	private float cameraOriginalZoomLevel;

	public void StartCameraTransitionToMainMap(bool isFromStroyAniamtion = false) {
		Messenger.Broadcast("StartLoadingWayPoint", MessengerMode.DONT_REQUIRE_LISTENER);

		GameObject TitleContainer =  GameObject.Find("TitleContainer");
		if(TitleContainer != null) {
			TitleContainer.GetComponent<Animation>().Play("Titleout_anim");
		}
		
		isCameraMovingToTarget = true;
		float cameraMoveSpeed = 1f;
		float waitTime = 1.2f;
		GameObject levelInfoContainer2 = GameObject.Find("LevelInfoContainerScript");
		if(levelInfoContainer2 != null) {
			if(LevelInfoContainerScript.Instance.mainLevelObjectPosition != Vector3.zero) {
				cameraMoveSpeed = 0;
				waitTime = 0f;
			}
		}
		iTween.MoveTo(gameObject, iTween.Hash("position", mainMapCameraPosition, "easetype", iTween.EaseType.easeOutCirc, "time", cameraMoveSpeed));
		iTween.RotateTo(gameObject, iTween.Hash("rotation", mainMapCameraRotation, "easetype", iTween.EaseType.easeOutCirc, "time", waitTime, "oncomplete", "CameraTransitionCompleted"));

		if(!Application.loadedLevelName.Equals("AppScene")){
			pveMapObj.transform.localPosition = pveObjPosition;
			pvpMapObj.transform.localPosition =  pvpObjPosition;
			mTutorialLoadingScript.enabled = true;
		} else {
			StartCoroutine( StartLandAnimation( waitTime ) );
		}
	}

	IEnumerator StartLandAnimation (float delay) {
		yield return new WaitForSeconds (delay);
		landAnimation.Play();
		mTutorialLoadingScript.enabled = true;
	}

	void TitleFadeOutDone() {
		titleObjects.SetActive(false);
	}
	
	void CameraTransitionCompleted() {
		//If first time play
		if(CustomPlayerPrefs.IsFirstLevelPlayed == false && UserCustomData.Instance.GetMainProgressLevel() >= 1 && UserCustomData.Instance.GetSubProgressLevel() > 1 && GameObject.FindGameObjectWithTag("Tutorial") == null){
			CustomPlayerPrefs.IsFirstLevelPlayed = true;
		}

		
		uIOjbects.SetActive(true);
		buttonOjbects.SetActive(true);
		buttonOjbects.transform.localEulerAngles = new Vector3 (50, 351.4084f, 352.1945f);
		settingButton.SetActive(true);
		mainMapCubesObject.SetActive(true);
		closeButton.SetActive(false);

		cameraOriginalZoomLevel = camera.fieldOfView;
		
		originalCameraPos = transform.localPosition;
		originalCameraRot = transform.localEulerAngles;
		
		isShowingWorldMap = true;
		isCameraMovingToTarget = false;
		
		GameObject levelInfoContainer = GameObject.Find("LevelInfoContainerScript");
		if(levelInfoContainer != null) {
			if(LevelInfoContainerScript.Instance.mainLevelObjectPosition != Vector3.zero) {
				if(LevelInfoContainerScript.Instance.shouldLoadSameLevel){
					ObjectSelected(LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.mainLevelObjectPosition, 
					               MENULOADTYPE.MAIN_LEVEL, string.Empty, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER, 0f, .5f, .5f,
					               LevelInfoContainerScript.Instance.mainLevelObjectPrefab);
					return;
				}else{
					if(LevelInfoContainerScript.Instance.mainLevel == UserCustomData.Instance.GetMainProgressLevel() 
					   && LevelInfoContainerScript.Instance.subLevel < UserCustomData.Instance.GetSubProgressLevel() 
					   && LevelInfoContainerScript.Instance.shouldProceedNextLevel 
					   && !LevelInfoContainerScript.Instance.shouldLoadGamePreview 
					   && CustomPlayerPrefs.IsFirstLevelPlayed){
						
						ObjectSelected(LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.mainLevelObjectPosition, 
						               MENULOADTYPE.MAIN_LEVEL, string.Empty, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER, .5f, .5f, .5f,
						               LevelInfoContainerScript.Instance.mainLevelObjectPrefab);
						
					}else if(LevelInfoContainerScript.Instance.mainLevel == UserCustomData.Instance.GetMainProgressLevel() //if current level is finished
					         && LevelInfoContainerScript.Instance.subLevel < UserCustomData.Instance.GetSubProgressLevel()
					         && LevelInfoContainerScript.Instance.shouldProceedNextLevel 
					         && LevelInfoContainerScript.Instance.shouldLoadGamePreview
					         && CustomPlayerPrefs.IsFirstLevelPlayed){
						
						LevelInfoContainerScript.Instance.shouldLoadGamePreview = true;
						
						ObjectSelected(LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.mainLevelObjectPosition, 
						               MENULOADTYPE.MAIN_LEVEL, string.Empty, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER, 0f, .5f, .5f,
						               LevelInfoContainerScript.Instance.mainLevelObjectPrefab);
						
					}else if(LevelInfoContainerScript.Instance.mainLevel < UserCustomData.Instance.GetMainProgressLevel()
					         && LevelInfoContainerScript.Instance.shouldProceedNextLevel && LevelInfoContainerScript.Instance.shouldLoadGamePreview 
					         && !UserCustomData.Instance.allLevelFinished) {
						
						LevelInfoContainerScript.Instance.SetSubLevelObjectAndPosition(null,Vector3.zero);
						
						if(LevelInfoContainerScript.Instance.mainLevelObjectPrefab != null) {
							GameObject mainMap = (GameObject)Instantiate(LevelInfoContainerScript.Instance.mainLevelObjectPrefab);
							LevelSelectionScript[] mainLevelChilds = mainMap.GetComponentsInChildren<LevelSelectionScript>();
							
							if(mainLevelChilds != null && mainLevelChilds.Length > 0) {
								foreach (LevelSelectionScript aLevelSelectionScript in mainLevelChilds)
								{
									if(aLevelSelectionScript.gameObject.GetComponent<LevelCheckInMap>().level == UserCustomData.Instance.GetMainProgressLevel()){
										LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
										aLevelSelectionScript.LoadAssetBundle((error, resultLevel) => {
											
											if(resultLevel != null){
												aLevelSelectionScript.NextMapPrefab = resultLevel;												
												if(aLevelSelectionScript.NextMapPrefab.name.Contains(UserCustomData.Instance.GetMainProgressLevel().ToString())){
													LevelInfoContainerScript.Instance.SetSubLevelObjectAndPosition(aLevelSelectionScript.NextMapPrefab, aLevelSelectionScript.cameraPosition);
													LevelInfoContainerScript.Instance.shouldLoadGamePreview = true;
													
													ObjectSelected(LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.mainLevelObjectPosition, 
													               MENULOADTYPE.MAIN_LEVEL, string.Empty, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER, 0f, .5f, .5f,
													               LevelInfoContainerScript.Instance.mainLevelObjectPrefab);
												}
											}
											
											LoadingSpinner.Instance.DisableLoadingSpinner();
										});
										break;
									}
								}
							}
						}
					}
				}
			}
			//after finish the first level
			if(LevelInfoContainerScript.Instance.mainLevel == 0 && LevelInfoContainerScript.Instance.subLevel == 1){
				CustomPlayerPrefs.IsFirstLevelPlayed = true;
				
				LevelInfoContainerScript.Instance.SetLevelInfo(0,0,false,null,0);
				
				LevelInfoContainerScript.Instance.SetShouldProceedNextLevel(true, false, false);
				
				GameObject PVELevel = GameObject.Find("PVECube");
				if(PVELevel != null && LevelInfoContainerScript.Instance.shouldProceedNextLevel 
				   && !LevelInfoContainerScript.Instance.shouldLoadGamePreview){
					isFromTutorial = true;
					PVELevel.GetComponent<LevelSelectionScript>().LoadMainMenu();
				}
			}
		}
		LevelInfoContainerScript.Instance.isComingFromPreviousGame = false;
	}
	
	void Start() {
		homeButton.GetComponent<ButtonFunctionCallOption>().functionCallTargetObj = gameObject;
		homeButton.GetComponent<ButtonFunctionCallOption>().functionName = "BackToMainMap";

		#if UNITY_WP8
		#else
		if(!AppController.Instance.isLoggedInAlready){
			iTween.MoveTo(gameObject, iTween.Hash("position", startingCameraPos, "easetype", iTween.EaseType.easeOutCirc, "time", 4.5f, "oncomplete" , "FirstCameraAnimDone"));
			iTween.RotateTo(gameObject, iTween.Hash("rotation", startingCameraRot, "easetype", iTween.EaseType.easeOutCirc, "time", 5f));
		}
		#endif

		SoundManager.StartMusic(SoundManager.SFXType.map_music);
	}
	
	void LateUpdate() {

			if(shouldBackToOriginalZoom) {
				if (camera.fieldOfView == minZoomLevel) {
					zoomBackTimer = 1f;
					shouldBackToOriginalZoom = false;
					return;
				}
				if( camera.fieldOfView > minZoomLevel) {
					zoomBackTimer -= Time.deltaTime;
					camera.fieldOfView -= ( 1f - zoomBackTimer ) * ( camera.fieldOfView - minZoomLevel );
				} else {
					zoomBackTimer = 1f;
					shouldBackToOriginalZoom = false;
					camera.fieldOfView = minZoomLevel;
				}

				camera.fieldOfView = Mathf.Clamp(camera.fieldOfView, 0.1f, 179.9f); 
			}
			
			if(GameObject.FindGameObjectWithTag("Tutorial") == null) {
				GameObject hoveredObject = UICamera.hoveredObject;
				
				BoxCollider boxCollider = null;
				if (hoveredObject != null) {
					boxCollider = hoveredObject.collider as BoxCollider;
				} 
				
				if(boxCollider == null && !isCameraMovingToTarget) {
					HandleCameraDragging();
				}
			}
	}

	private void HandleCameraDragging() {
		if(Input.touchCount == 1) {
			if (cameraDragging == false && shouldKeepTrackDragging) {
				dragOrigin = Input.GetTouch(0).position;
				cameraDragging = true;
			} 
		}

		if ((Input.touchCount != 1)) {
			
			// zoom in and out
			if ( Input.touchCount == 2 && menuLoadType == MENULOADTYPE.MAIN_LEVEL ) {
				if (cameraDragging == false && shouldKeepTrackDragging) {
					cameraDragging = true;
				} 
				
				if(cameraDragging) {
					// Store both touches.
					Touch touchZero = Input.GetTouch(0);
					Touch touchOne = Input.GetTouch(1);
					
					// Find the position in the previous frame of each touch.
					Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
					Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
					
					// Find the magnitude of the vector (the distance) between the touches in each frame.
					float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
					float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
					
					// Find the difference in the distances between each frame.
					float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
					
					if (camera.isOrthoGraphic) {
						camera.orthographicSize += deltaMagnitudeDiff * orthoZoomSpeed;
						
						// Make sure the orthographic size never drops below zero.
						camera.orthographicSize = Mathf.Max(camera.orthographicSize, 0.1f);
					} else {
					  
						if(camera.fieldOfView >= minZoomLevel && camera.fieldOfView <= maxZoomLevel) {
							camera.fieldOfView += deltaMagnitudeDiff * perspectiveZoomSpeed;
							
							if(camera.fieldOfView < minZoomLevel) {
								camera.fieldOfView = minZoomLevel;
							}
							else if(camera.fieldOfView > maxZoomLevel) {
								camera.fieldOfView = maxZoomLevel;
							}
						}else if(camera.fieldOfView < minZoomLevel){
							camera.fieldOfView = minZoomLevel;
							shouldKeepTrackDragging = false;
							cameraDragging = false;
						}else if(camera.fieldOfView > maxZoomLevel){
							camera.fieldOfView = maxZoomLevel;
							shouldKeepTrackDragging = false;
							cameraDragging = false;
						}
						camera.fieldOfView = Mathf.Clamp(camera.fieldOfView, 0.1f, 179.9f); 
						
						didZoomChanged = true;
					}
				}
			} else {
				if(Input.touchCount == 0) {
					if (cameraDragging && Mathf.Abs(movingDistance.x) > 15f || Mathf.Abs(movingDistance.z) > 15f){
						Debug.LogError(movingDistance);
						
						Vector3 holdingOriginalPos = originalCameraPos;
						if(menuLoadType == MENULOADTYPE.MAIN_LEVEL){
							holdingOriginalPos = MainMapOriginalCameraPos;
						}else if(menuLoadType == MENULOADTYPE.SUB_LEVEL){
							holdingOriginalPos = subMapCameraPos;
						}
						
						Vector3 destinationObjectPosition = new Vector3(transform.localPosition.x + movingDistance.x / 2,transform.localPosition.y,transform.localPosition.z + movingDistance.z / 2);
						float leftOffset =  (menuLoadType == MENULOADTYPE.MAIN_MENU || menuLoadType == MENULOADTYPE.SUB_LEVEL) ? menuOuterLeftOffset : outerLeftOffset;
						float rightOffset = (menuLoadType == MENULOADTYPE.MAIN_MENU || menuLoadType == MENULOADTYPE.SUB_LEVEL) ? menuOuterRightOffset : outerRightOffset;
						float topOffset = (menuLoadType == MENULOADTYPE.MAIN_MENU || menuLoadType == MENULOADTYPE.SUB_LEVEL) ? menuOuterTopOffset : outerTopOffset;
						float bottomOffset = (menuLoadType == MENULOADTYPE.MAIN_MENU || menuLoadType == MENULOADTYPE.SUB_LEVEL) ? menuOuterBottomOffset : outerBottomOffset;
						
						if (destinationObjectPosition.x > holdingOriginalPos.x + rightOffset || destinationObjectPosition.x < holdingOriginalPos.x - leftOffset) {
							destinationObjectPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, destinationObjectPosition.z);
						}
						
						if (destinationObjectPosition.z > holdingOriginalPos.z + topOffset || destinationObjectPosition.z < holdingOriginalPos.z - bottomOffset) {
							destinationObjectPosition = new Vector3(destinationObjectPosition.x, transform.localPosition.y, transform.localPosition.z);
						}
						movingDistance = Vector3.zero;
						iTween.MoveTo(gameObject, iTween.Hash("position", destinationObjectPosition, "easetype", iTween.EaseType.easeInOutSine, "time", .3f));
					}
				}
				shouldKeepTrackDragging = true;
				cameraDragging = false;
			} 
		} else {
			
			Vector3 currentMousePosition = Vector3.zero;
			currentMousePosition = Input.GetTouch(0).position;

			if(dragOrigin != currentMousePosition && cameraDragging) {
				Messenger.Broadcast("MouseIsDragging", MessengerMode.DONT_REQUIRE_LISTENER);
				
				Vector3 holdingOriginalPos = originalCameraPos;
				
				if(menuLoadType == MENULOADTYPE.MAIN_LEVEL) {
					holdingOriginalPos = MainMapOriginalCameraPos;
				}else if(menuLoadType == MENULOADTYPE.SUB_LEVEL) {
					holdingOriginalPos = subMapCameraPos;
				}
				
				Vector3 destinationObjectPosition = transform.localPosition + new Vector3( (dragOrigin.x - currentMousePosition.x) * (menuLoadType == MENULOADTYPE.MAIN_MENU || menuLoadType == MENULOADTYPE.SUB_LEVEL ? 1 : 2.8f), 
				                                                                    0, 
				                                                                    (dragOrigin.y - currentMousePosition.y) * (menuLoadType == MENULOADTYPE.MAIN_MENU || menuLoadType == MENULOADTYPE.SUB_LEVEL ? 1 : 2.8f));
				
				movingDistance = new Vector3(dragOrigin.x - currentMousePosition.x, 0, dragOrigin.y - currentMousePosition.y); 
				
				float leftOffset = (menuLoadType == MENULOADTYPE.MAIN_MENU || menuLoadType == MENULOADTYPE.SUB_LEVEL) ? menuOuterLeftOffset : outerLeftOffset;
				float rightOffset = (menuLoadType == MENULOADTYPE.MAIN_MENU || menuLoadType == MENULOADTYPE.SUB_LEVEL) ? menuOuterRightOffset : outerRightOffset;
				float topOffset = (menuLoadType == MENULOADTYPE.MAIN_MENU || menuLoadType == MENULOADTYPE.SUB_LEVEL) ? menuOuterTopOffset : outerTopOffset;
				float bottomOffset = (menuLoadType == MENULOADTYPE.MAIN_MENU || menuLoadType == MENULOADTYPE.SUB_LEVEL) ? menuOuterBottomOffset : outerBottomOffset;
				
				if (destinationObjectPosition.x > holdingOriginalPos.x + rightOffset || destinationObjectPosition.x < holdingOriginalPos.x - leftOffset) {
					destinationObjectPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, destinationObjectPosition.z);
				}
				
				if (destinationObjectPosition.z > holdingOriginalPos.z + topOffset || destinationObjectPosition.z < holdingOriginalPos.z - bottomOffset) {
					destinationObjectPosition = new Vector3(destinationObjectPosition.x, transform.localPosition.y, transform.localPosition.z);
				}

				transform.localPosition = new Vector3(destinationObjectPosition.x, transform.localPosition.y, destinationObjectPosition.z);
				dragOrigin = Input.GetTouch(0).position;
			}
		}
	}
	
	void cameraBounceDone () {
		shouldKeepTrackDragging = true;
		cameraDragging = true;
		
		if(Input.touchCount == 1) {
			if (cameraDragging == false && shouldKeepTrackDragging) {
				dragOrigin = Input.GetTouch(0).position;
			} 
		}
	}
	
	public void ObjectSelected(Vector3 _targetPosition, MENULOADTYPE _menuLoadType, object sceneName, SCENE_TRANSITION_TYPE _sceneTransitionType, float cameraMoveSpeed, float _fadeOutTime, float _fadeInTime, GameObject nextMapPrefab = null, int mainLevel = -1, int subLevel = -1) {
		if(!isCameraMovingToTarget && !didZoomChanged) {
			regionIconContainer.SetActive(false);

			menuLoadType = _menuLoadType;
			cameraTargetPosition = _targetPosition;
			
			sceneTransitionType = _sceneTransitionType;
			
			fadeOutTime = _fadeOutTime;
			fadeInTime = _fadeInTime;
			
			isShowingWorldMap = false;
			
			if(nextMapPrefab != null)
			{
				if(menuLoadType == MENULOADTYPE.MAIN_LEVEL)
				{
					LevelInfoContainerScript.Instance.SetMainLevelObjectAndPosition(nextMapPrefab, _targetPosition);
					
					mainLevelMap = (GameObject)Instantiate(nextMapPrefab);
					mainLevelMap.name = nextMapPrefab.name;
					
					mainLevelMap.transform.parent = transform.parent;
					mainLevelMap.transform.localPosition = nextMapPrefab.transform.localPosition;
					mainLevelMap.transform.localScale = nextMapPrefab.transform.localScale;
					
					Destroy(mainLevelRelatedObjectContainer);
					mainLevelRelatedObjectContainer = null;
					
					mainLevelRelatedObjectContainer = mainLevelMap;
					AnalyticsManager.Instance.PostEvent("enter_pve");
					MainMapOriginalCameraPos = _targetPosition;
					
					LevelSelectionScript[] subLevelChilds = mainLevelMap.GetComponentsInChildren<LevelSelectionScript>();
					
					foreach (LevelSelectionScript aLevelSelectionScript in subLevelChilds)
					{
						LevelCheckInMap aLevelCheckInMap = aLevelSelectionScript.gameObject.GetComponent<LevelCheckInMap>();
						if(aLevelCheckInMap != null) {
							if(aLevelCheckInMap.aLevelType == LEVEL_TYPE.LEVEL_MAIN)
							{
								if(UserCustomData.Instance.GetMainProgressLevel() == aLevelCheckInMap.level
								   && aLevelSelectionScript.regionOnly_CameraPosition != Vector3.zero)
								{
									_targetPosition = aLevelSelectionScript.regionOnly_CameraPosition;
									MainMapLevelCameraPos = _targetPosition;
									break;
								}
							}
						}
						
					}
					
					if( mainLevelRelatedObjectContainer != null ) {
						mainLevelRelatedObjectContainer.SetActive(false);
					}
				}
				else if ( menuLoadType == MENULOADTYPE.SUB_LEVEL )
				{
					LevelInfoContainerScript.Instance.SetSubLevelObjectAndPosition(nextMapPrefab, _targetPosition);
					
					subLevelMap = (GameObject)Instantiate(nextMapPrefab);
					subLevelMap.name = nextMapPrefab.name;
					
					subLevelMap.transform.parent = transform.parent;
					subLevelMap.transform.localPosition = nextMapPrefab.transform.localPosition;
					subLevelMap.transform.localScale = nextMapPrefab.transform.localScale;
					
					Destroy(subLevelRelatedObjectContainer);
					subLevelRelatedObjectContainer = null;
					
					subLevelRelatedObjectContainer = subLevelMap;

					if(cameraMoveSpeed == 0) {
						LevelInfoContainerScript.Instance.isComingFromPreviousGame = true;
					}

					if(subLevelRelatedObjectContainer != null) {
						subLevelRelatedObjectContainer.SetActive(false);
					}

					LevelSelectionScript[] subLevelChilds = mainLevelMap.GetComponentsInChildren<LevelSelectionScript>();

					foreach (LevelSelectionScript aLevelSelectionScript in subLevelChilds) {

						LevelCheckInMap aLevelCheckInMap = aLevelSelectionScript.gameObject.GetComponent<LevelCheckInMap>();

						if(aLevelCheckInMap != null) {
							if(aLevelCheckInMap.aLevelType == LEVEL_TYPE.LEVEL_MAIN) {
								if(GameObject.Find("PVELevelController").GetComponent<MainGameLevelController>().currentLevel == aLevelCheckInMap.level
								   && aLevelSelectionScript.regionOnly_CameraPosition != Vector3.zero) {

									MainMapLevelCameraPos = aLevelSelectionScript.regionOnly_CameraPosition;
									break;
								}
							}
						}
					}
				} 
			}
			
			isCameraMovingToTarget = true;
			
			if(menuLoadType == MENULOADTYPE.MAIN_LEVEL || menuLoadType == MENULOADTYPE.MAIN_MENU) {
				Hashtable ht = new Hashtable();
				ht.Add("sceneName", sceneName);
				ht.Add("cameraMoveSpeed", cameraMoveSpeed);
				
				if(menuLoadType == MENULOADTYPE.MAIN_LEVEL && UserCustomData.Instance.GetMainProgressLevel() == 0){
					LoadLevel(ht);
					LoadLevelComplete(ht);
				}else{
					iTween.MoveTo(gameObject, iTween.Hash("position", _targetPosition, "easetype", iTween.EaseType.easeInOutExpo, "time", cameraMoveSpeed, "onstart", "LoadLevel", "onstartparams", ht, "oncomplete", "LoadLevelComplete", "oncompleteparams", ht));
				}
			} else if(menuLoadType == MENULOADTYPE.SUB_LEVEL) {

				iTween.MoveTo(gameObject, iTween.Hash("position", _targetPosition, "easetype", iTween.EaseType.easeInOutExpo, "time", cameraMoveSpeed, "oncomplete", "SubLevelViewLoad"));
				Invoke("BackToOriginalZoom", .35f);
			} else if(menuLoadType == MENULOADTYPE.LOAD_GAME_PREVIEW) {
				aGamePreviewObject = (GameObject)Instantiate(aGamePreviewObjectPrefab);
				aGamePreviewObject.name = aGamePreviewObjectPrefab.name;
				aGamePreviewObject.transform.localPosition = aGamePreviewObjectPrefab.transform.localPosition;
				
				GamePreviewController aGamePreviewController = aGamePreviewObject.GetComponent<GamePreviewController>();
				aGamePreviewController.SetParentButtonPosition(new Vector3(0,0,0));
				Debug.Log(mainLevel + " : " + subLevel);
				aGamePreviewController.SetLevelInfo(mainLevel,subLevel);
				
				isCameraMovingToTarget = false;
			}
			enableMouseMove = false;
		}
		
		if(didZoomChanged) {
			didZoomChanged = false;
		}
	}
	
	void SubLevelViewLoad() {
		subMapCameraPos = transform.localPosition;
		
		if(mainLevelRelatedObjectContainer != null) {
			mainLevelRelatedObjectContainer.SetActive(false);
		}
		
		if(subLevelRelatedObjectContainer != null) {
			subLevelRelatedObjectContainer.SetActive(true);
		}
		
		isCameraMovingToTarget = false;
		
		if(UserCustomData.Instance.GetMainProgressLevel() != 0) {
			closeButton.SetActive(true);
			closeButton.GetComponent<ButtonFunctionCallOption>().functionName = "BackToMainLevelMap";
		}
	}
	
	void LoadLevel(object ht) {
		Hashtable aHashTable = ((Hashtable)ht);
		string sceneName = (string)((Hashtable)ht)["sceneName"];
		float cameraMoveSpeed = (float)((Hashtable)ht)["cameraMoveSpeed"];
		
		if(sceneName != null && sceneName.ToString().Length > 0) {
			SceneTransitionController.Instance.LoadLevel (sceneName.ToString(), fadeOutTime, fadeInTime, sceneTransitionType);
		}
		mainMenuRelatedObjectContainer.SetActive(false);
	}
	
	void LoadLevelComplete(object ht) {
		Hashtable aHashTable = ((Hashtable)ht);
		string sceneName = (string)((Hashtable)ht)["sceneName"];
		float cameraMoveSpeed = (float)((Hashtable)ht)["cameraMoveSpeed"];
		
		enableMouseMove = true;
		
		mainLevelRelatedObjectContainer.SetActive(true);
		closeButton.SetActive(true);
		closeButton.GetComponent<ButtonFunctionCallOption>().functionName = "BackToMainMap";
		
		MainMapCameraRot = transform.localEulerAngles;
		
		isCameraMovingToTarget = false;
		
		if(menuLoadType == MENULOADTYPE.MAIN_LEVEL) {
			GameObject nextMapPrefab = null;
			Vector3 targetCameraPosition = Vector3.zero;
			
			if(UserCustomData.Instance.GetMainProgressLevel() == 0) {
				LevelSelectionScript[] subLevelChilds = mainLevelMap.GetComponentsInChildren<LevelSelectionScript>();
				
				foreach (LevelSelectionScript aLevelSelectionScript in subLevelChilds)
				{
					if(aLevelSelectionScript.gameObject.name.Equals("Region0")){
						LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
						aLevelSelectionScript.LoadAssetBundle((error, resultLevel) => {
							
							if(resultLevel != null){
								aLevelSelectionScript.NextMapPrefab = resultLevel;
								nextMapPrefab = aLevelSelectionScript.NextMapPrefab;
								
								if(mainLevelRelatedObjectContainer != null) {
									mainLevelRelatedObjectContainer.SetActive(false);
								}
								
								ObjectSelected(targetCameraPosition, MENULOADTYPE.SUB_LEVEL, string.Empty, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER, cameraMoveSpeed, .5f, .5f, nextMapPrefab);
							}
							
							LoadingSpinner.Instance.DisableLoadingSpinner();
						});
						
						targetCameraPosition = aLevelSelectionScript.cameraPosition;
					}
				}
			}
			
			if(cameraMoveSpeed == 0) {
				
				if((UserCustomData.Instance.GetSubProgressLevel() > LevelInfoContainerScript.Instance.subLevel && LevelInfoContainerScript.Instance.subLevelObjectPosition != Vector3.zero)
				   || UserCustomData.Instance.GetMainProgressLevel() > LevelInfoContainerScript.Instance.mainLevel) {
					// From tutorial level back to main level
					isCameraMovingToTarget = false;				
					didZoomChanged = false;

					ObjectSelected(LevelInfoContainerScript.Instance.subLevelObjectPosition, MENULOADTYPE.SUB_LEVEL, string.Empty, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER, 0f, .5f, .5f, LevelInfoContainerScript.Instance.subLevelObjectPrefab);
				}
			}
		}
	}
	
	void BackToOriginal() {
		iTween.MoveTo(gameObject, iTween.Hash("position", originalCameraPos, "easetype", iTween.EaseType.easeInOutExpo, "time", 1, "oncomplete", "BackToOriginalCompleted"));
		
		Invoke("BackToOriginalZoom", .35f);

		//Set main game level back to 0
		GameObject.Find("PVELevelController").GetComponent<MainGameLevelController>().currentLevel = 0;
		
		LevelInfoContainerScript.Instance.SetMainLevelObjectAndPosition(null,Vector3.zero);
		LevelInfoContainerScript.Instance.SetSubLevelObjectAndPosition(null,Vector3.zero);
	}
	
	void BackToOriginalZoom() {
		shouldBackToOriginalZoom = true;
	}
	
	void BackToOriginalCompleted() {
		regionIconContainer.SetActive(true);
		if(mainMenuRelatedObjectContainer != null) {
			mainMenuRelatedObjectContainer.SetActive(true);
		}
		
		if(mainLevelRelatedObjectContainer != null) {
			mainLevelRelatedObjectContainer.SetActive(false);
		}
		
		if(subLevelRelatedObjectContainer != null) {
			subLevelRelatedObjectContainer.SetActive(false);
		}
		
		enableMouseMove = false;
		isShowingWorldMap = true;
		
		menuLoadType = MENULOADTYPE.LOAD_SCENE;
		
		isCameraMovingToTarget = false;
	}
	
	void BackToMainLevel() {
		iTween.MoveTo(gameObject, iTween.Hash("position", MainMapLevelCameraPos, "easetype", iTween.EaseType.easeInOutExpo, "time", 1, "oncomplete", "BackToMainLevelCompleted"));
		
		Invoke("BackToOriginalZoom", .35f);
		
		closeButton.GetComponent<ButtonFunctionCallOption>().functionName = "BackToMainMap";
	}
	
	void BackToMainLevelCompleted() {
		menuLoadType = MENULOADTYPE.MAIN_LEVEL;
		mainLevelRelatedObjectContainer.SetActive(true);
		
		if(subLevelRelatedObjectContainer != null) {
			subLevelRelatedObjectContainer.SetActive(false);
		}
		
		enableMouseMove = true;
	}
	
	public void BackToMainLevelMap() {
		BackToMainLevel();
		closeButton.SetActive(true);
	}
	
	public void BackToMainMap() {
		if(CustomPlayerPrefs.IsFirstLevelPlayed == false && UserCustomData.Instance.GetMainProgressLevel() >= 1 && UserCustomData.Instance.GetSubProgressLevel() > 1 ){
			CustomPlayerPrefs.IsFirstLevelPlayed = true;
		}
		
		BackToOriginal();
		closeButton.SetActive(false);
	}
	
	void OnEnable() {
		if(menuLoadType == MENULOADTYPE.LOAD_GAME_PREVIEW) {
			menuLoadType = MENULOADTYPE.SUB_LEVEL;
		}
	}
	
	void OnDestroy() {
		mainMenuRelatedObjectContainer = null;
		mainLevelRelatedObjectContainer = null;
		subLevelRelatedObjectContainer = null;
		closeButton = null;
		aGamePreviewObjectPrefab = null;
		titleAnimation = null;
		titleObjects = null;
		uIOjbects = null;
		buttonOjbects = null;
		settingButton = null;
		mainMapCubesObject = null;
		homeButton = null;
		regionIconContainer = null;
		landAnimation = null; 
		pveMapObj = null;
		pvpMapObj = null;
		mTutorialLoadingScript = null;
	}
}

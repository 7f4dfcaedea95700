/*
 * Turns a sky horizon model into a backdrop that always surrounds the camera: Start swaps the
 * shader on horscroll and its sibling renderers, and LateUpdate recentres the model on the main
 * camera each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using static Main;

public class Horizon : MonoBehaviour {

	void Start() {
		Transform horscroll = Main.FindByName(this.transform, "horscroll");
		Main.DisableAllMeshColliders(this.transform);
		if (horscroll != null) {
			foreach (Transform child in horscroll.parent) {
				MeshRenderer mr0 = child.gameObject.GetComponent<MeshRenderer>();
				if (mr0 != null) {
					Material[] materials = mr0.materials;
					if (materials != null) {
						int i = 0;
						foreach (Material material in materials) {
							if (child.gameObject.name == "horscroll") {
								material.shader = Shader.Find("UnMech3/Effects/Mech3_SkyHorizon");
							} else {
								material.shader = Shader.Find("UnMech3/Effects/Mech3_SkyHorizon");
							}
							// Render queue 0 draws these materials before the rest of the scene.
							material.renderQueue = 0;
							i++;
						}
					}
					mr0.materials = materials;
				}
			}
		}
	}

	void Update() {
	}

	void LateUpdate() {
		Camera mainCam = Camera.main;
		if (mainCam != null) {
			transform.position = mainCam.transform.position;
			transform.localScale = Vector3.one * 2f;
		}
	}
}

// Stand-in for the Input System's PlayerInput component: it holds the actions asset and enables its current action
// map while it is enabled. The default map is the asset's first, as the inspector sets it.
namespace UnityEngine.InputSystem
{
	public class PlayerInput : MonoBehaviour
	{
		InputActionAsset asset;
		InputActionMap map;

		public InputActionAsset actions
		{
			get { return asset; }
			set
			{
				map?.Disable();
				map = null;
				asset = value;
				if (isActiveAndEnabled)
					OnEnable();
			}
		}

		public InputActionMap currentActionMap
		{
			get { return map; }
			set
			{
				map?.Disable();
				map = value;
				if (isActiveAndEnabled)
					map?.Enable();
			}
		}

		void OnEnable()
		{
			if (map == null && asset != null && asset.maps.Count > 0)
				map = asset.maps[0];
			map?.Enable();
		}

		void OnDisable() { map?.Disable(); }
	}
}

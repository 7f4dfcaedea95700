// Stand-in for Unity's Camera and Light: they hold what the code sets; the camera's screen/world conversions use
// a real perspective projection over the Screen (or its target texture); nothing is drawn or lit.
namespace UnityEngine
{
	public enum LightType { Spot, Directional, Point }

	public enum LightShadows { None, Hard, Soft }

	public class Camera : Behaviour
	{
		Rect viewport = new Rect(0f, 0f, 1f, 1f);

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public RenderTexture targetTexture { get; set; }
		public bool forceIntoRenderTexture { get; set; }

		// the first enabled camera tagged MainCamera, as in Unity
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.enabled && c.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}

		// the normalized viewport rectangle, clamped to the unit square as Unity does
		public Rect rect
		{
			get { return viewport; }
			set
			{
				float xMin = Mathf.Clamp01(value.xMin), yMin = Mathf.Clamp01(value.yMin);
				viewport = Rect.MinMaxRect(xMin, yMin, Mathf.Clamp(value.xMax, xMin, 1f), Mathf.Clamp(value.yMax, yMin, 1f));
			}
		}

		float targetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float targetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public int pixelWidth { get { return Mathf.RoundToInt(viewport.width * targetWidth); } }
		public int pixelHeight { get { return Mathf.RoundToInt(viewport.height * targetHeight); } }

		public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

		float tanHalfFov { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		// x, y in pixels from the bottom left of the target; z is the depth along the camera's forward axis, in world units
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = v.z * tanHalfFov;
			float ndcX = h == 0f ? 0f : v.x / (h * aspect);
			float ndcY = h == 0f ? 0f : v.y / h;
			return new Vector3(viewport.x * targetWidth + (ndcX + 1f) * 0.5f * pixelWidth, viewport.y * targetHeight + (ndcY + 1f) * 0.5f * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float ndcX = pixelWidth == 0 ? 0f : (position.x - viewport.x * targetWidth) / pixelWidth * 2f - 1f;
			float ndcY = pixelHeight == 0 ? 0f : (position.y - viewport.y * targetHeight) / pixelHeight * 2f - 1f;
			float h = position.z * tanHalfFov;
			return transform.position + transform.rotation * new Vector3(ndcX * h * aspect, ndcY * h, position.z);
		}

		// from the near plane, through the given pixel
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(near, near - transform.position);
		}
	}

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public LightShadows shadows { get; set; }
	}
}

// Stand-in for Unity's RectTransform (the Transform of a UI element): anchors, pivot and size with Unity's maths
// against the parent's rect; there is no layout pass, so a parent's later resize does not move its children.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }

		Vector2 min = new Vector2(0.5f, 0.5f), max = new Vector2(0.5f, 0.5f), pivotPoint = new Vector2(0.5f, 0.5f);

		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Vector2 anchorMin { get { return min; } set { Vector2 a = anchoredPosition; min = value; anchoredPosition = a; } }
		public Vector2 anchorMax { get { return max; } set { Vector2 a = anchoredPosition; max = value; anchoredPosition = a; } }
		// a new pivot moves the rect about the element's place; the children keep their places against the rect's anchors
		public Vector2 pivot
		{
			get { return pivotPoint; }
			set
			{
				Vector2 a = anchoredPosition;
				List<(RectTransform, Vector2)> kept = new List<(RectTransform, Vector2)>();
				foreach (Transform child in children)
					if (child is RectTransform rt)
						kept.Add((rt, rt.anchoredPosition));
				pivotPoint = value;
				anchoredPosition = a;
				foreach ((RectTransform rt, Vector2 at) in kept)
					rt.anchoredPosition = at;
			}
		}

		Vector2 ParentSize { get { return parent is RectTransform p ? p.rect.size : Vector2.zero; } }

		// where anchoredPosition (0,0) lies in the parent's local space
		Vector2 AnchorReference
		{
			get
			{
				if (!(parent is RectTransform p))
					return Vector2.zero;
				Rect r = p.rect;
				Vector2 a = new Vector2(Mathf.Lerp(min.x, max.x, pivotPoint.x), Mathf.Lerp(min.y, max.y, pivotPoint.y));
				return r.min + Vector2.Scale(r.size, a);
			}
		}

		public Vector2 anchoredPosition
		{
			get { return (Vector2)localPosition - AnchorReference; }
			set { Vector2 p = AnchorReference + value; localPosition = new Vector3(p.x, p.y, localPosition.z); }
		}

		public Rect rect
		{
			get
			{
				Vector2 size = Vector2.Scale(ParentSize, max - min) + sizeDelta;
				return new Rect(-Vector2.Scale(pivotPoint, size), size);
			}
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivotPoint); }
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - pivotPoint);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivotPoint); }
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, pivotPoint);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 s = sizeDelta;
			s[i] = size - ParentSize[i] * (max[i] - min[i]);
			sizeDelta = s;
		}
	}
}

// Stand-in for NGUI: UIRect, the base of widgets and panels (alpha, anchors, corners).
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	/// <summary>One side's anchor: a target, a fraction of the target's extent and a pixel offset.</summary>
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;
		[NonSerialized] public UIRect rect;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			Set(relative, absolute);
		}
	}

	public enum AnchorUpdate
	{
		OnEnable,
		OnUpdate,
		OnStart,
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);
	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

	protected bool mStarted = false;

	public Transform cachedTransform { get { return transform; } }
	public GameObject cachedGameObject { get { return gameObject; } }

	public abstract float alpha { get; set; }

	/// <summary>Own alpha times the alpha of the rects above.</summary>
	public virtual float finalAlpha
	{
		get
		{
			UIRect p = parent;
			return p != null ? alpha * p.finalAlpha : alpha;
		}
	}

	/// <summary>
	/// frameID is ignored and nothing is cached in this stub; in NGUI the frame number lets the
	/// alpha be worked out once per frame.
	/// </summary>
	public float CalculateFinalAlpha(int frameID) { return finalAlpha; }

	/// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
	public abstract Vector3[] localCorners { get; }

	public virtual Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			Transform t = transform;
			for (int i = 0; i < 4; ++i) c[i] = t.TransformPoint(c[i]);
			return c;
		}
	}

	public UIRect parent
	{
		get
		{
			Transform t = transform.parent;
			return t != null ? NGUITools.FindInParents<UIRect>(t.gameObject) : null;
		}
	}

	public UIRoot root { get { return NGUITools.FindInParents<UIRoot>(gameObject); } }

	public bool isAnchored
	{
		get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
	}

	public void SetAnchor(Transform t)
	{
		leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = t;
		UpdateAnchors();
	}

	public void SetAnchor(GameObject go)
	{
		SetAnchor(go != null ? go.transform : null);
	}

	/// <summary>Stretches over the target with the given pixel offsets on each side.</summary>
	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		Transform t = go != null ? go.transform : null;
		leftAnchor.Set(t, 0f, left);
		rightAnchor.Set(t, 1f, right);
		bottomAnchor.Set(t, 0f, bottom);
		topAnchor.Set(t, 1f, top);
		UpdateAnchors();
	}

	public void ResetAnchors()
	{
		// This stub only clears the cached rects; NGUI looks each one up again from its anchor's
		// target.
		leftAnchor.rect = rightAnchor.rect = bottomAnchor.rect = topAnchor.rect = null;
	}

	public void UpdateAnchors()
	{
		if (isAnchored) OnAnchor();
	}

	/// <summary>
	/// Empty here, so anchors move nothing unless a subclass overrides it; in NGUI widgets and
	/// panels move their sides to the anchors here.
	/// </summary>
	protected virtual void OnAnchor() { }

	/// <summary>The target's sides (left, bottom, right, top) in the space of <paramref name="relativeTo"/>.</summary>
	protected static bool GetSides(Transform target, Transform relativeTo, out float left, out float bottom, out float right, out float top)
	{
		left = bottom = right = top = 0f;
		if (target == null) return false;
		UIRect r = target.GetComponent<UIRect>();
		if (r != null)
		{
			Vector3[] wc = r.worldCorners;
			Vector3 bl = relativeTo != null ? relativeTo.InverseTransformPoint(wc[0]) : wc[0];
			Vector3 tr = relativeTo != null ? relativeTo.InverseTransformPoint(wc[2]) : wc[2];
			left = bl.x;
			bottom = bl.y;
			right = tr.x;
			top = tr.y;
			return true;
		}
		Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(target.position) : target.position;
		left = right = p.x;
		bottom = top = p.y;
		return true;
	}

	protected virtual void OnEnable()
	{
		if (mStarted && updateAnchors == AnchorUpdate.OnEnable) UpdateAnchors();
	}

	protected virtual void Start()
	{
		mStarted = true;
		UpdateAnchors();
	}

	protected virtual void Update()
	{
		if (mStarted && updateAnchors == AnchorUpdate.OnUpdate) UpdateAnchors();
	}
}

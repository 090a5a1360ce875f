/*
 * Base for pieces that balls bounce off: it decides how a ball's velocity changes on contact,
 * manages an optional snow cover, and reports balls near the piece. Bounce is the entry point. It
 * asks an active cover first, then the velocity and position modifiers. Those modifiers can switch
 * to a sliding response when the piece is placed on a spline and the contact follows the curve.
 * When ActivateEffectCheck has been called, message listeners keep ballsAlive current and Update
 * broadcasts area entered and left events. Memento save and restore bring back the sprite, colour
 * or texture, the cover and the effect-check flag.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class CollisionableObject : Originator, IScoreObject {

	public const float SLIDE_ANGLE                      = 30f;
	/// <summary>
	/// Contacts at this incoming speed or slower never take the curved sliding path in
	/// BounceVelocityModifier.
	/// </summary>
	public const float SLIDE_SPEED_THRESHOLD            = 2f;
	public const float SLIDE_FRICTION_FACTOR            = 0f;
	
	public string category = "default";

	public Cover cover;
	public GameObject snowCoverPrefab;
	public Sprite respawnSprite;
	protected Renderer _renderer;
	protected SpriteRenderer _spriteRenderer;
	protected SpriteMeshRenderer _spriteMeshRenderer;
	public bool isGoal;

	/// <summary>
	/// Serialized but hidden so the spline link set through Curve survives saving without showing
	/// in the Inspector; curved and index cache whether a usable curve exists and this piece's
	/// point on it.
	/// </summary>
	[SerializeField][HideInInspector]
	private Spline curve;
	[SerializeField][HideInInspector]
	private bool curved;
	[SerializeField][HideInInspector]
	private int index;
	public Joint2D joint;
	public bool coverGravity = true;
	
	protected bool canBeCovered = true;
	private bool activateEffectCheck;
	public float bigAreaRadius = 3;
	public float smallAreaRadius = 0.6f;
	public Vector2 smallAreaOffset = Vector2.zero;
	/// <summary>
	/// Balls tracked by Update for area events; filled by ActivateEffectCheck and kept current by
	/// the message handlers.
	/// </summary>
	protected List<Ball> ballsAlive = new List<Ball>();
	protected List<Ball> inBigArea = new List<Ball>();
	protected List<Ball> inSmallArea = new List<Ball>();
	private float distance;

	public abstract void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0);

	public string Category {
		get {
			return this.category;
		}
	}

	public virtual int GetScore(int rebounds) {
		return ScoreManager.DefaultScoreMethod(this, rebounds);
	}

	/// <summary>
	/// Hides the inherited renderer member so callers get the cached renderer, which SetRenderers
	/// may move to another GameObject.
	/// </summary>
	public new Renderer renderer
	{
		get
		{
			return this._renderer;
		}
	}

	public Spline Curve {
		get {
			return curve;
		}
		// An empty curve (no bezier curves) counts the same as null. A non-empty one places this
		// piece on its nearest spline point and registers it there.
		set {
			if (value == null || value.bezierCurves.Count == 0) {
				this.curved = false;
			} else {
				this.curved = true;
				this.SetIndex(value);
			}
			this.curve = value;
		}
	}

	public int? Index {
		// The index is worked out lazily when the flag was never set but a usable curve is
		// assigned, so a piece whose curve was serialized still resolves its position on first
		// read.
		get {
			if (!curved) {
				if (Curve == null || Curve.bezierCurves.Count == 0) {
					return null;
				} else {
					curved = true;
					SetIndex(Curve);
				}
			}
			return index;
		}
		set {
			if (value.HasValue) this.index = value.Value;
		}
	}

	private void SetIndex(Spline curve) {
		// Writing the piece into the spline point is what lets neighbouring pieces find it through
		// Previous and Next.
		this.index = SplineUtils.GetIndexFromPosition(curve, this.transform.position);
		curve.piecePoints[this.index].piece = this;
	}

	/// <summary>
	/// Neighbours are only reported on a continuous spline; a curve with a gap, or a piece not on a
	/// curve, gives null.
	/// </summary>
	public CollisionableObject Previous
	{
		get
		{
			if (Index != null && !Curve.hasGap) {
				SplinePoint point = Curve.piecePoints[Index.Value].Previous;
				return point == null ? null : point.piece;
			} else {
				return null;
			}
		}
	}

	public CollisionableObject Next
	{
		get
		{
			if (Index != null && !Curve.hasGap) {
				SplinePoint point = Curve.piecePoints[Index.Value].Next;
				return point == null ? null : point.piece;
			} else {
				return null;
			}
		}
	}

	public virtual bool IsAlive 
	{ 
		get
		{
			return gameObject.activeSelf;
		}
	}

	public bool IsCovered
	{
		get
		{
			return this.cover != null && this.cover.IsActive;
		}
	}

	/// <summary>
	/// Differs from !IsCovered in also requiring canBeCovered and a snow prefab, matching the
	/// conditions Cover checks before instantiating.
	/// </summary>
	public bool CanBeCovered {
		get {
			return this.canBeCovered && (this.cover == null || !this.cover.IsActive) && this.snowCoverPrefab != null;
		}
	}

	/// <summary>
	/// When a joint is present and the game runs outside the editor, the visible renderer is copied
	/// onto a new "JointedParent" object. The original is destroyed, and this object is then
	/// re-parented beneath the new one with the same position, rotation and scale. The cached
	/// renderer fields are repointed to the copies.
	/// </summary>
	public void SetRenderers () {
		if (this.joint == null) this.joint = GetComponent<Joint2D>();
		if (this.joint != null) {
			InitializeRenderers();
			if (!Application.isEditor) {
				GameObject jointedGO = new GameObject("JointedParent");
				jointedGO.layer = this.gameObject.layer;
				if (_renderer != null && _spriteRenderer != null) {
					SpriteRenderer spriteRenderer = jointedGO.AddComponent<SpriteRenderer>();
					spriteRenderer.sprite = this._spriteRenderer.sprite;
					spriteRenderer.sortingLayerName = this._spriteRenderer.sortingLayerName;
					spriteRenderer.sortingOrder = this._spriteRenderer.sortingOrder;
					spriteRenderer.sharedMaterial = this._spriteRenderer.sharedMaterial;
					Destroy(this._spriteRenderer);
					this._renderer = spriteRenderer;
					this._spriteRenderer = spriteRenderer;
				} else if (_renderer != null && _spriteMeshRenderer != null) {
					MeshFilter meshFilter = jointedGO.AddComponent<MeshFilter>();
					// The mesh is read before the MeshFilter on this object is destroyed below, so
					// the parent gets the same geometry.
					meshFilter.mesh = GetComponent<MeshFilter>().mesh;
					MeshRenderer meshRenderer = jointedGO.AddComponent<MeshRenderer>();
					meshRenderer.sharedMaterial = this._renderer.sharedMaterial;
					SpriteMeshRenderer spriteMeshRenderer = jointedGO.AddComponent<SpriteMeshRenderer>();
					SplineUtils.NormalizeTileUVs(jointedGO.GetComponent<MeshFilter>().mesh);
					spriteMeshRenderer.sprite = this._spriteMeshRenderer.sprite;
					spriteMeshRenderer.layerId = this._spriteMeshRenderer.layerId;
					spriteMeshRenderer.orderInLayer = this._spriteMeshRenderer.orderInLayer;
					spriteMeshRenderer.tint = this._spriteMeshRenderer.tint;
					DestroyImmediate(this._spriteMeshRenderer);
					DestroyImmediate(this._renderer);
					DestroyImmediate(GetComponent<MeshFilter>());
					this._renderer = spriteMeshRenderer.GetComponent<MeshRenderer>();
					this._spriteMeshRenderer = spriteMeshRenderer;
				} else {
					Debug.LogError("No renderer found");
				}
				jointedGO.transform.parent = this.transform.parent;
				jointedGO.transform.position = transform.position;
				jointedGO.transform.rotation = transform.rotation;
				jointedGO.transform.localScale = transform.localScale;
				this.transform.parent = jointedGO.transform;
			}
		}
    }

    /// <summary>
    /// Unsubscribes the handlers that ActivateEffectCheck subscribed.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
	    Messenger.RemoveListener<GameObject>("BallInScene", OnBallInScene);
        Messenger.RemoveListener<Ball, Ball>("BallConverted", OnBallConverted);
	    Messenger.RemoveListener<Ball, bool>("BallDied", OnBallDied);
    }

    public virtual void InitializeRenderers()
    {
		// A renderer already cached (for example one moved by SetRenderers) is kept rather than
		// looked up again on this object.
		if (this._renderer == null) {
			this._renderer = GetComponent<Renderer>();
		}
		if (this._renderer != null && this._renderer is SpriteRenderer) {
			this._spriteRenderer = (SpriteRenderer) this._renderer;
		} else if (this._renderer != null && this._renderer is MeshRenderer) {
			this._spriteMeshRenderer = GetComponent<SpriteMeshRenderer>();
		}
    }

    protected virtual void Update() {
	    if (activateEffectCheck && ballsAlive.Count > 0) {
		    foreach (Ball ball in ballsAlive) {
		    	// The small area is centred at position plus smallAreaOffset; the big-area test
		    	// below measures from that same point.
		    	distance = Vector2.Distance(new Vector2(transform.position.x, transform.position.y) + smallAreaOffset, ball.transform.position);
			    // Entered events repeat every frame while the ball stays inside. Left events fire
			    // only once, on leaving, because they depend on list membership. A ball inside the
			    // small radius is not added to inBigArea. So a ball that jumps from the small area
			    // to beyond the big radius in one frame sends no left event.
			    if (distance <= smallAreaRadius) {
				    Messenger.Broadcast<CollisionableObject, Ball>("SmallAreaEntered", this, ball);
				    if (!inSmallArea.Contains(ball)) {
					    inSmallArea.Add(ball);
				    }
			    } else if (distance > smallAreaRadius && distance <= bigAreaRadius) {
				    if (inSmallArea.Contains(ball)) {
					    inSmallArea.Remove(ball);
					    Messenger.Broadcast<CollisionableObject, Ball>("SmallAreaLeft", this, ball);
				    }
				    Messenger.Broadcast<CollisionableObject, Ball>("BigAreaEntered", this, ball);
				    if (!inBigArea.Contains(ball)) {
					    inBigArea.Add(ball);
				    }
			    } else if (distance > bigAreaRadius && inBigArea.Contains(ball)) {
				    inBigArea.Remove(ball);
				    Messenger.Broadcast<CollisionableObject, Ball>("BigAreaLeft", this, ball);
			    }
		    }
	    }
    }

    private void OnDrawGizmosSelected ()
    {
	    if (activateEffectCheck && ballsAlive.Count > 0) {
	    	Gizmos.color = Color.red;
	    	Gizmos.DrawWireSphere(transform.position + new Vector3(smallAreaOffset.x, smallAreaOffset.y, 0), smallAreaRadius);
		    Gizmos.color = Color.green;
	    	Gizmos.DrawWireSphere(transform.position, bigAreaRadius);
	    }
    }

	public void ActivateEffectCheck (List<Ball> balls) {
		// Repeated calls do nothing, so listeners are never registered twice.
		if (activateEffectCheck) return;
		Messenger.AddListener<GameObject>("BallInScene", OnBallInScene);
		Messenger.AddListener<Ball, Ball>("BallConverted", OnBallConverted);
		Messenger.AddListener<Ball, bool>("BallDied", OnBallDied);
		activateEffectCheck = true;
		ballsAlive.Clear();
		ballsAlive.AddRange(balls);
	}

	protected void OnBallInScene (GameObject ball) {
		ballsAlive.Add(ball.GetComponent<Ball>());
	}

	/// <summary>
	/// oldBall may be null, in which case the new ball is simply added.
	/// </summary>
	protected virtual void OnBallConverted(Ball oldBall, Ball newBall) {
		if (oldBall != null) ballsAlive.Remove(oldBall);
		ballsAlive.Add(newBall);
	}

	protected void OnBallDied(Ball ball, bool normalDeath) {
		ballsAlive.Remove(ball);
	}

	/// <summary>
	/// An active cover gets the first chance to handle the bounce. Otherwise, a ball not already
	/// marked as collided goes through the velocity and position modifiers. Hit is skipped when the
	/// ball's previous curved object is this piece, so sliding along the same piece does not hit it
	/// again.
	/// </summary>
	public virtual void Bounce(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out bool recalculatePrediction) {
		recalculatePrediction = true;
		Vector2 velocityResult;
		if (IsCovered && cover.Bounce(ball, collisionNormal, incomingVelocity, contactPoint, out velocityResult)) {
			ball.SetVelocity(velocityResult);
		} else {
			if (ball != null && !ball.alreadyCollided) {
				if (BounceVelocityModifier(ball, collisionNormal, incomingVelocity, contactPoint, ball.previousCurvedObject, out velocityResult, out recalculatePrediction)) {
					ball.SetVelocity(velocityResult);
				}
	            Vector2 positionResult;
	            if (BouncePositionModifier(ball, collisionNormal, incomingVelocity, contactPoint, out positionResult))
	            {
		            ball.SetPosition(positionResult, BounceDelay());
	            }
			}
		if (ball.previousCurvedObject != this) Hit(ball, contactPoint, incomingVelocity);
		}
	}

	public virtual bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction) {
		// The sliding path needs a continuous curve, a known index and a speed above
		// SLIDE_SPEED_THRESHOLD.
		if (Curve != null && Index != null && !Curve.hasGap && incomingVelocity.magnitude > SLIDE_SPEED_THRESHOLD) {
			if (Curve.piecePoints[Index.Value].bezier != null) {
				BezierCurve bezier;
				// Halla el contacto exacto con la curva para calcular la normal exacta
				float normalT = SplineUtils.IntersectionParamWithLine(Curve.piecePoints[Index.Value].bezier, contactPoint, collisionNormal, out bezier);
			
				if (bezier == null) {
					bezier = Curve.piecePoints[Index.Value].bezier;
				}
				// A parameter outside 0..1 means the normal line did not meet the bezier within
				// this piece, so the flat response below is used.
				if (normalT >= 0 && normalT <= 1) {
					// Halla la normal cóncava exacta
					Vector2 concaveNormal = bezier.GetConcaveNormalAt(normalT);
					// Only when the collider's normal is within 8 degrees of the curve's exact
					// normal is the contact treated as lying on the curve.
					if (Vector2.Angle(collisionNormal, concaveNormal) < 8f || Vector2.Angle(collisionNormal, concaveNormal) > 352f) {
						return CurvedCollision(ball, concaveNormal, incomingVelocity, previousCurvedObject, out velocityResult, out recalculatePrediction);
					}
				}
			}
		}
		// Jointed pieces compute the bounce from their collider's physics material. Others return
		// false, and Bounce then leaves the ball's velocity as it is.
		if (joint != null) {
			velocityResult = PhysicsSimulation.CalculateBounceVelocity(collisionNormal, incomingVelocity, GetComponent<Collider2D>().sharedMaterial);
			recalculatePrediction = true;
			return true;
		} else {
			recalculatePrediction = true;
			velocityResult = new Vector2();
			return false;
		}
	}
	
	private bool CurvedCollision (Ball ball, Vector2 normal, Vector2 incomingVelocity, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction) {
		// A ball on this piece or on a neighbouring piece of the same spline keeps sliding, and so
		// does a grazing hit with velocity 60 to 120 degrees off the normal.
		float angle = Vector2.Angle(normal, incomingVelocity);
		bool isTheSame = previousCurvedObject != null && (this == previousCurvedObject.Previous || this == previousCurvedObject.Next || previousCurvedObject == this);
		if (isTheSame || angle >= 60f && angle <= 120f) {
			// The normal is turned 90 degrees toward the side the ball is travelling, giving the
			// tangent along the curve.
			Vector2 direction = Quaternion.AngleAxis(90 * Mathf.Sign(Vector3.Cross(normal, incomingVelocity).z), Vector3.forward) * normal;
			// For a new contact with material friction 0.4: sqrt(0.4 * 0.1) = 0.2, so the ball
			// keeps 0.8 of its speed. Continuing a slide multiplies by zero inside the root, so no
			// speed is lost.
			float friction = (1 - Mathf.Sqrt(GetComponent<Collider2D>().sharedMaterial.friction * 0.1f * (isTheSame ? 0 : 1)));
            velocityResult = direction.normalized * incomingVelocity.magnitude * friction;
			if (ball != null) {
				// Switches the ball to scripted movement: its collider is disabled and its body
				// made kinematic, starting from its last position and velocity. This is done only
				// if not already simulating.
				if (!ball.simulated || ball.simulatedBounces < 1) {
					ball.simulated = true;
					ball.simulatedBounces = Mathf.Max (1, ball.simulatedBounces);
					ball.Collider.enabled = false;
	            	ball.RigidBody.isKinematic = true;
	            	ball.originSegmentPoint = ball.lastPosition;
			        ball.initialVelocity = ball.lastVelocity; 
			        ball.step = 0;
				}
			}
			// A continued slide keeps the existing prediction; a new slide asks for it to be
			// recalculated.
			recalculatePrediction = !isTheSame;
			return true;
		} else {
			recalculatePrediction = true;
			velocityResult = Vector2.zero;
			return false;
		}
	}

	public virtual bool BouncePositionModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out Vector2 positionResult) {
		positionResult = new Vector2();
		return false;
	}
	/// <summary>
	/// The default value is passed to Ball.SetPosition whenever a subclass's BouncePositionModifier
	/// returns true.
	/// </summary>
	public virtual float BounceDelay()
	{
		return -1;
	}

	public void Cover (CoverType coverType,
		                   bool appearParticles = false,
		                   bool bend = true) {
		// A cover that exists but is no longer active is removed first so a fresh one can be
		// created.
		if (this.cover != null && !this.cover.IsActive) this.DeleteCover();
		if (this.cover == null && this.canBeCovered) {
			// Only SNOW is handled; other cover types leave the piece uncovered.
			switch (coverType) {
			case CoverType.SNOW:
				if (this.snowCoverPrefab != null) {
					GameObject snowCover = Instantiate(this.snowCoverPrefab, transform.position, transform.rotation) as GameObject;
					snowCover.transform.parent = transform;
					snowCover.transform.localScale = new Vector3(1,1,1);
					if (coverGravity) {
						// With coverGravity, a piece rotated between 90 and 270 degrees gets its
						// cover turned 180 degrees.
						if (transform.rotation.eulerAngles.z > 90f && transform.rotation.eulerAngles.z < 270f) {
							snowCover.transform.Rotate(0f, 0f, 180f);
						}
					}

					snowCover.GetComponent<Cover>().category = (this.isGoal ? "pink" : "blue");
					
					// Bending needs Index.Value, so it relies on the curve having bezier curves;
					// otherwise the flat cover is drawn one sorting order above the piece.
					if (this.Curve != null && bend) {
						this.BendCover(snowCover.GetComponent<Cover>());
					} else {
						Transform child = snowCover.transform.GetChild(0);
						child.GetComponent<Renderer>().sortingLayerID = _renderer.sortingLayerID;
						child.GetComponent<Renderer>().sortingOrder = _renderer.sortingOrder + 1;
					}

					this.cover = snowCover.GetComponent<Cover>();
					this.cover.collisionableObject = this;

					if (appearParticles && this.cover is SnowCover) {
						GameObject appearParticles_ = ((SnowCover)this.cover).appearParticles;
						if (appearParticles_ != null) {
							GameObject appearParticles_child = Instantiate(appearParticles_, transform.position, snowCover.transform.rotation) as GameObject;
							appearParticles_child.transform.SetParent(transform);
	                    	Destroy(appearParticles_child, 5f);
                    	}
                	}
				} else {
					Debug.LogError(this.name + " " +
						                   this.transform.localPosition +
						                   " You have not defined a SnowCover prefab to instantiate.");
				}
				break;
			}
		}
	}

	/// <summary>
	/// Destroy in play mode, DestroyImmediate in edit mode, where Unity does not run deferred
	/// destruction.
	/// </summary>
	public void DeleteCover () {
		if (this.cover != null) {
			if (this.cover.gameObject != null) {
				if (Application.isPlaying) {
					Destroy (this.cover.gameObject);
				} else {
					DestroyImmediate (this.cover.gameObject);
				}
			}
			this.cover = null;
		}
	}

	public void BendCover (Cover cover) {
		GameObject sCover = cover.gameObject;
        Transform child = sCover.transform.GetChild (0);
        // Offsets the cover's child and swaps in the curved sprite before bending it along this
        // piece's spline point.
        child.localPosition = new Vector3 (0.002f, 0.013f, 0f);
		child.GetComponent <SpriteRenderer> ().sprite = sCover.GetComponent<Cover>().curvedSprite;
		SplineUtils.Bend (child.gameObject, this.Curve.piecePoints [this.Index.Value], null, null);

		if (this._renderer == null) this._renderer = transform.GetComponent<Renderer>();
        child.GetComponent<Renderer>().sortingLayerID = _renderer.sortingLayerID;
        child.GetComponent<Renderer>().sortingOrder = _renderer.sortingOrder + 1;
	}

	/// <summary>
	/// Inactive objects save nothing. Sprite renderers store their sprite, or their colour when
	/// there is no sprite. Sprite mesh renderers store sprite, tint and the "_Diffuse" texture.
	/// </summary>
	protected override void OnSaveToMemento (Caretaker caretaker) {
		if (gameObject.activeSelf) {
			CollisionableObjectMemento collisionableObjectMemento = new CollisionableObjectMemento();
			if (_spriteRenderer != null) {
				if (_spriteRenderer.sprite != null) {
					collisionableObjectMemento.defaultSprite = _spriteRenderer.sprite;
				} else {
	                collisionableObjectMemento.defaultColor = _spriteRenderer.color;
				}
			} else if (_spriteMeshRenderer != null) {
	            collisionableObjectMemento.defaultSprite = _spriteMeshRenderer.sprite;
				collisionableObjectMemento.defaultColor = _spriteMeshRenderer.tint;
				collisionableObjectMemento.defaultTexture = _renderer.material.GetTexture("_Diffuse");
			}

            collisionableObjectMemento.isCovered = IsCovered;
			collisionableObjectMemento.activateEffectCheck = activateEffectCheck;

			caretaker.AddMemento(this, collisionableObjectMemento);
        }
    }

    public override void RestoreFromMemento (Memento memento) {
		CollisionableObjectMemento collisionableObjectMemento = memento as CollisionableObjectMemento;
		// Restores in priority order: sprite first, then texture, then colour. The colour applies
		// only to sprite renderers.
		if (collisionableObjectMemento.defaultSprite != null) {
			if (_spriteRenderer != null) {
				_spriteRenderer.sprite = collisionableObjectMemento.defaultSprite;
			} else if (_spriteMeshRenderer != null) {
				_spriteMeshRenderer.sprite = collisionableObjectMemento.defaultSprite;
			}
		} else if (collisionableObjectMemento.defaultTexture != null) {
			_renderer.material.SetTexture("_Diffuse", collisionableObjectMemento.defaultTexture);
		} else if (_spriteRenderer != null) {
           	_spriteRenderer.color = collisionableObjectMemento.defaultColor;
		}

        // Removes a cover added since the save, but never recreates one that was saved as covered.
        // The object is reactivated after restoring.
        if (!collisionableObjectMemento.isCovered && IsCovered) {
            DeleteCover();
        }
	    activateEffectCheck = collisionableObjectMemento.activateEffectCheck;
		gameObject.SetActive(true);
    }
	/// <summary>
	/// Does nothing without a respawnSprite. The pooled respawn object is placed over this piece
	/// and parented to it. For "circle_" pieces on a curve with a mesh, it is bent along the spline
	/// point. Its previous parent is passed to RespawnSprite.Respawn.
	/// </summary>
	public void Respawn(float waitTime = 0f, float time  = 1f) {
		if (respawnSprite != null) {
		GameObject respawnSpr = GameController.instance.GetPooledObject(GameController.instance.respawnPrefab);
		respawnSpr.transform.position = transform.position;
		respawnSpr.transform.rotation = transform.rotation;
		respawnSpr.transform.localScale = transform.lossyScale;

		Transform parent = respawnSpr.transform.parent;
		respawnSpr.transform.parent = transform;

		if (!respawnSpr.GetComponent<Renderer>()) {
		respawnSpr.AddComponent<SpriteRenderer>();
		}
		respawnSpr.GetComponent<SpriteRenderer>().sprite = respawnSprite;
		MeshFilter meshFilter = this._renderer.GetComponent<MeshFilter>();

		if (gameObject.name.StartsWith("circle_") && curve != null  && meshFilter != null) {
			SplineUtils.Bend(respawnSpr, curve.piecePoints[index], meshFilter.mesh, null);
		}

		respawnSpr.GetComponent<RespawnSprite>().Respawn(waitTime, time, parent);
	}
	}
}

/*
 * Turns a wall's sprite into a mesh that carries a per-instance id and paints it with splashes
 * when balls bounce off it. Start gives each canvas the next value of a shared counter and bakes
 * it into the mesh's second UV channel. For a sprite wall it swaps the SpriteRenderer for a
 * MeshFilter, MeshRenderer and SpriteMeshRenderer. Bounce routes each new contact to Paint or Hit.
 * Paint records the new color, broadcasts "TileColored", and keeps a single PaintSplash child,
 * killing the old one whenever a replacement is spawned.
 */
using UnityEngine;

public class CanvasObject : NoScoreUnbreakableObject {
	/// <summary>
	/// Shared by every instance, so ids follow the order in which Start runs across all canvases.
	/// </summary>
	private static int lastId = 0;
	protected const float POWER_FACTOR = 0.4f;
	/// <summary>
	/// Kept out of serialization; Start assigns the id at runtime and the same value goes into the
	/// mesh and every splash.
	/// </summary>
	[System.NonSerialized]
	public int id;

	public PaintColor PaintedColor {get; private set;}
	public bool IsPainted {get; private set;}

	public GameObject splashObject;
	public GameObject paintTrailParticles;

	/// <summary>
	/// Widens a sprite's 2D vertex to 3D with z = 0, for Array.ConvertAll.
	/// </summary>
	private static System.Converter<Vector2, Vector3> cv2v3 = delegate (Vector2 vector) {
		return (Vector3) vector;
	};
	/// <summary>
	/// Widens a sprite's ushort triangle index to the int that Mesh.triangles takes.
	/// </summary>
	private static System.Converter<ushort, int> cus2i = delegate (ushort triangle) {
		return (int) triangle;
	};

	/// <summary>
	/// The one splash this canvas keeps; a replacement is only spawned after this one is told to
	/// Die.
	/// </summary>
	protected PaintSplash currentSplash = null;

	protected override void Start() {
		base.Start();
		id = lastId;
		lastId++;
		
        if(_spriteMeshRenderer != null) { // is sprite mesh
            // MeshFilter.mesh hands back this object's own mesh instance, so writing the id into
            // it leaves other users of the shared mesh unchanged.
            GenerateMaskableMesh(GetComponent<MeshFilter>().mesh, id);
        }
        else { // is normal wall
            if(_spriteRenderer == null) {
                _spriteRenderer = GetComponent<SpriteRenderer>(); // get the sprite
            }
            // The sprite's settings are copied before the renderer is destroyed, because they are
            // needed for the replacement components.
            Sprite tempSprite = _spriteRenderer.sprite;
            Color tempColor = _spriteRenderer.color;
            Material tempMaterial = _spriteRenderer.sharedMaterial;
            int tempSortingLayer = _spriteRenderer.sortingLayerID;
            int tempOrderInLayer = _spriteRenderer.sortingOrder;
            Mesh tempMeshObject = GenerateMaskableMesh(_spriteRenderer.sprite, id);
            // Unity allows only one Renderer per GameObject, so the SpriteRenderer must be gone
            // before a MeshRenderer can be added.
            DestroyImmediate(_spriteRenderer); // remove the spriteRenderer

            gameObject.AddComponent<MeshFilter>().mesh = tempMeshObject;

            _renderer = gameObject.AddComponent<MeshRenderer>();
            _renderer.material = tempMaterial;

            SpriteMeshRenderer tempMeshRenderer = gameObject.AddComponent<SpriteMeshRenderer>();
            tempMeshRenderer.sprite = tempSprite;
            tempMeshRenderer.tint = tempColor;
            tempMeshRenderer.layerId = tempSortingLayer;
            tempMeshRenderer.orderInLayer = tempOrderInLayer;
        }
	}

	// Bounce effect
	public override void Bounce(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity,
        Vector2 contactPoint, out bool recalculatePrediction) {
		base.Bounce(ball, collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);

		// Contacts with the ball's previousCurvedObject are ignored. If only the canvas is
		// painted, Paint still runs, but it returns with no effect when the ball carries no color.
		if(ball.previousCurvedObject != this) {
			if(ball.IsPainted || IsPainted) {
				Paint(ball, contactPoint, collisionNormal);
			}
			else {
				Hit(ball, contactPoint, incomingVelocity);
			}
		}
	}

    protected static Mesh GenerateMaskableMesh(Mesh mesh, int id) {
        Vector2[] uv2s = new Vector2[mesh.vertices.Length];
        Vector4[] tangents = new Vector4[mesh.vertices.Length];
        for(int i = 0; i < mesh.vertices.Length; i++) {
            // Every vertex gets uv2.x = id / 1000 (id 42 gives 0.042) and a fixed tangent of (1,
            // 0, 0, 0).
            uv2s[i] = new Vector2((float) id / 1000f, 0f);
            tangents[i] = new Vector4(1f, 0f, 0, 0);
        }

        mesh.uv2 = uv2s;
        mesh.tangents = tangents;
        return mesh;
    }

    public static Mesh GenerateMaskableMesh(Sprite mySprite, int id) {
        Mesh mesh = new Mesh();
        mesh.vertices = System.Array.ConvertAll<Vector2, Vector3>(mySprite.vertices, cv2v3);
        mesh.triangles = System.Array.ConvertAll<ushort, int>(mySprite.triangles, cus2i);
        mesh.uv = mySprite.uv;

        return GenerateMaskableMesh(mesh, id);
    }

	// OnCollision handling
	public void Paint(Ball ball, Vector2 contactPoint, Vector2 collisionNormal) {
		// Paint only if the ball is bringing paint
		if(ball.PaintedColor != null) {
			// Speed is square-rooted and scaled by how head-on the hit is. A speed of 4 hitting
			// straight on gives 2 × 0.4 × 1 = 0.8; at 45° it gives 0.8 × 0.707 ≈ 0.57.
			float power = Mathf.Sqrt(ball.lastVelocity.magnitude) * POWER_FACTOR *
				Mathf.Abs(Vector2.Dot(collisionNormal, ball.lastVelocity.normalized));

			// Evaluated before PaintedColor is updated, so the color test compares the ball
			// against the canvas's previous color. A weaker hit of the same color keeps the
			// existing splash.
			bool createNew =    currentSplash == null ||
								currentSplash != null && (currentSplash.power < power || ball.PaintedColor != PaintedColor); // group penalty

			if(IsPainted == false || ball.PaintedColor != PaintedColor) { // only call method if paint is different
				PaintedColor = (PaintColor) ball.PaintedColor;
				IsPainted = true;
				Messenger.Broadcast<CollisionableObject, Ball, PaintColor>("TileColored", this, ball, (PaintColor) PaintedColor);

				// Spawn the circle paint trail particles
				if(Singleton<AppConfig>.Instance.Quality != QualityLevel.HIGH && paintTrailParticles != null) {
					// Falls back to a fresh instance when the pool returns nothing.
					GameObject particlesObject = GameController.instance.GetPooledObject(paintTrailParticles);
					if(particlesObject == null) {
						particlesObject = Instantiate(paintTrailParticles) as GameObject;
					}
					particlesObject.transform.position = transform.position;

					TravellingParticles travellingParticles = particlesObject.GetComponent<TravellingParticles>();
					if(travellingParticles != null) {
						Vector3 toPosition;
						switch(PaintedColor) {
						case PaintColor.GREEN: toPosition = GameController.instance.goalContainer.color1Text.transform.position; break;
						case PaintColor.RED: toPosition = GameController.instance.goalContainer.color2Text.transform.position; break;
						case PaintColor.PURPLE: toPosition = GameController.instance.goalContainer.color3Text.transform.position; break;
						case PaintColor.YELLOW: toPosition = GameController.instance.goalContainer.color4Text.transform.position; break;
						// Colors not listed above fly to the first goal text.
						default: toPosition = GameController.instance.goalContainer.color1Text.transform.position; break;
						}

						travellingParticles.GetComponent<Renderer>().material.color = PaintBucket.GetTintColor((PaintColor) PaintedColor);
						travellingParticles.Travel(transform.position, toPosition);
					}
				}
			}

			if(createNew) { // only create a tile if the paint is first added or it is more powerful that the already spawned
				if(currentSplash != null) { currentSplash.Die(); }

				// Calculate splash position
				Vector3 splashPositionDisplacement = Vector3.zero;
				if(name.Contains("circle_canvas")) { // special case to tweak position on top and bottom of canvases
					// For circle canvases, the splash is pushed toward whichever side faces the
					// normal. The sides are tested in the order up, right, down, with left as the
					// remaining case.
					if(Vector2.Angle(transform.up, collisionNormal) < 45f) {
						splashPositionDisplacement = transform.up;
					}
					else if(Vector2.Angle(transform.right, collisionNormal) < 45f) {
						splashPositionDisplacement = transform.right;
					}
					else if(Vector2.Angle(-transform.up, collisionNormal) < 45f) {
						splashPositionDisplacement = -transform.up;
					}
					else {
						splashPositionDisplacement = -transform.right;
					}

					splashPositionDisplacement *= 0.2f; // reduce magnitude of vector
				}

				// A zero displacement means this is not a circle canvas, so the splash sits at the
				// contact point. Random.Range with ints excludes the upper bound, so the angle
				// runs from 0 to 358 degrees.
				PaintSplash splash = (Instantiate(splashObject, splashPositionDisplacement == Vector3.zero ?
                    (Vector3) contactPoint : transform.position + splashPositionDisplacement, Quaternion.Euler(0, 0, Random.Range(0, 359))) as GameObject).GetComponent<PaintSplash>();

				splash.transform.SetParent(transform, true);
				splash.power = power;
				splash.SetColor((PaintColor) PaintedColor);
				splash.SetId(id);
				currentSplash = splash;
			}

			// Config particle effect
			if(ball.paintSplash != null && ball.lastVelocity.magnitude > 0.08f) {
				// Power above 0.75 picks the fast splash prefab, as in the 0.8 head-on example.
				// Contacts slower than 0.08 get no particle effect.
				GameObject inkSplashRain = Instantiate(power > 0.75f ? ball.paintSplash : ball.paintSplashSlow)
                    as GameObject;
				// The tilt is the angle from the right axis to the contact offset, given a sign by
				// whether the contact is below the canvas centre. Mathf.Sign returns 1 at zero.
				inkSplashRain.transform.Rotate(Mathf.Sign(transform.position.y - contactPoint.y) *
					Vector2.Angle(Vector2.right, contactPoint - (Vector2) transform.position), 0, 0);
				inkSplashRain.transform.position = new Vector3(contactPoint.x, contactPoint.y, 0);
				inkSplashRain.GetComponent<ParticleSystemRenderer>().material.color =
					PaintBucket.GetTintColor((PaintColor) PaintedColor);
				// Only direct children are visited, and each one is tinted through its own
				// ParticleSystemRenderer.
				foreach(Transform child in inkSplashRain.transform) { // paint all ParticleSystemRenderer childs
					child.GetComponent<ParticleSystemRenderer>().material.color =
						PaintBucket.GetTintColor((PaintColor) PaintedColor);
				}
			}
		}
	}

	// No ball stationed version, power set to standard static
	public void Paint(PaintColor newColor) {
		// Repainting with the current color does nothing, so no new splash or broadcast results.
		if(newColor != PaintedColor) { // only create tile if the color is different
			PaintedColor = newColor;
			IsPainted = true;
			// No ball is involved, so listeners receive null in its place.
			Messenger.Broadcast<CollisionableObject, Ball, PaintColor>("TileColored", this, null, (PaintColor) PaintedColor);

			if(currentSplash != null) {
				currentSplash.Die();
			}

			PaintSplash splash = (Instantiate(splashObject, transform.position, Quaternion.Euler(0, 0, Random.Range(0, 359)))
                as GameObject).GetComponent<PaintSplash>();
			splash.transform.SetParent(transform, true);
			// A fixed power, which a later ball hit replaces only if it exceeds 1.2 or brings a
			// different color.
			splash.power = 1.2f;
			splash.SetColor((PaintColor) PaintedColor);
			splash.SetId(id);
			currentSplash = splash;
		}
	}
}

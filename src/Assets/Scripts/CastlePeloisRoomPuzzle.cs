/*
 * Runs a moon-sequence puzzle on two rotating circle entities. Each Gear holds one entity's angle
 * and velocity. When it has a GearAnimator, that animator writes those values every frame, and the
 * Gear then turns the angle into bounds and rotation about a pivot. Moon clicks are appended to
 * clickSequence and checked against a pattern of moon kinds: a correct click turns the small
 * circle to that moon's angle while the big one spins, and once the small one arrives the big one
 * brakes. Eight correct clicks with the big circle at rest solve the puzzle, and all gear,
 * animator and sequence state round-trips through JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using HOGFramework.model;
using FlatFramework;

public class CastlePeloisRoomPuzzle : PuzzleScript
{
	/// <summary>
	/// Rotation state for one entity turning about a center that is fixed at construction, so only
	/// the angle changes what is drawn.
	/// </summary>
	class Gear
	{
		public Gear(float cruisingVelocity, float cruisingVelocityObtainingTime, Entity entity, Vector2 pivot)
		{
			this.CruisingVelocity = cruisingVelocity;
			// Acceleration is chosen so cruising speed is reached from rest in the given time: the
			// big circle's 90 over 1.0 gives 90 per second squared.
			this.BaseAcceleration = cruisingVelocity / cruisingVelocityObtainingTime;
			this.entity = entity;
			this.entityPivot = pivot;
			// The point the entity turns about is the bounds minimum plus size scaled by the
			// pivot; a (0.5, 0.5) pivot on a 377 by 377 box sits 188.5 in on both axes. It is read
			// from the bounds as they are now, so the entity must already be placed.
			this.entityCenter = entity.LocationAppearence.Bounds.Min + Vector2.Scale(entity.LocationAppearence.Bounds.Size, pivot);
		}
		
		public float CruisingVelocity { get; private set; }
		public float BaseAcceleration { get; private set; }
		public float CurrentAngle
		{
			get { return this.currentAngle; }
			// Manual writes are allowed only while no animator owns the gear and throw otherwise,
			// because an animator overwrites these values on every Update.
			set
			{
				if (Animator != null)
					throw new Exception();
				
				this.currentAngle = value;
			}
		}
		public float CurrentVelocity
		{
			get { return this.currentVelocity; }
			set
			{
				if (Animator != null)
					throw new Exception();
				
				this.currentVelocity = value;
			}
		}
		
		/// <summary>
		/// Called once per frame: an attached animator writes straight into the backing fields,
		/// bypassing the throwing setters, and the resulting angle is then applied to the entity.
		/// </summary>
		public void Update(float deltaTime)
		{
			if (Animator != null)
				Animator.Update(deltaTime, out this.currentAngle, out this.currentVelocity);
			
			Vector2 entityPosition;
			Vector2 entityScales;
			float entityRotation;
			// Turns center, unit scale, angle and pivot into the origin and rotation the entity
			// needs to appear turned about entityCenter; the returned scale is not used.
			Body.TSRPToTSR(this.entityCenter, Vector2.one, this.currentAngle, this.entityPivot, this.entity.LocationAppearence.Bounds.Size, out entityPosition, out entityScales, out entityRotation);

			// Only the origin is replaced; the size is kept from the current bounds.
			this.entity.LocationAppearence.Bounds = FlatBounds.OriginSize(entityPosition, this.entity.LocationAppearence.Bounds.Size);
			this.entity.LocationAppearence.Rotation = entityRotation;
		}
		
		/// <summary>
		/// Restores every field written by SaveToJson and looks the entity up by its saved ID. The
		/// animator is rebuilt only if one was saved; without that key the existing Animator stays
		/// in place.
		/// </summary>
		public void LoadFromJson(LitJson.JsonData data, CustomCollections.IImmutableOrderedDictionary<string, Entity> Entities)
		{	
			CruisingVelocity = data["CruisingVelocity"].AsSingle();
			BaseAcceleration = data["BaseAcceleration"].AsSingle();
			// Backing fields are written directly because the setters throw when an animator is
			// already attached.
			this.currentAngle = data["CurrentAngle"].AsSingle();
			this.currentVelocity = data["CurrentVelocity"].AsSingle();
			this.entity = Entities[data["Entity"].ToString()];
			this.entityCenter = new Vector2(data["EntityCenterX"].AsSingle(), data["EntityCenterY"].AsSingle());
			this.entityPivot = new Vector2(data["EntityPivotX"].AsSingle(), data["EntityPivotY"].AsSingle());
		
			if (data.Exists("Animator"))
				Animator = GearAnimator.CreateFromJson(data["Animator"], this);
		}
		public LitJson.JsonData SaveToJson()
		{
			LitJson.JsonData data = new LitJson.JsonData();
			
			data["CruisingVelocity"] = CruisingVelocity;
			data["BaseAcceleration"] = BaseAcceleration;
			data["CurrentAngle"] = (double)CurrentAngle;
			data["CurrentVelocity"] = (double)CurrentVelocity;
			data["Entity"] = entity.ID;
			data["EntityCenterX"] = (double)this.entityCenter.x;
			data["EntityCenterY"] = (double)this.entityCenter.y;
			data["EntityPivotX"] = (double)this.entityPivot.x;
			data["EntityPivotY"] = (double)this.entityPivot.y;
			
			if (Animator != null)
				data["Animator"] = Animator.SaveToJson();
			
			return data;
		}
		
		/// <summary>
		/// When non-null it drives angle and velocity each frame and locks the setters; a newly
		/// assigned animator takes the gear's current angle and velocity as its starting point.
		/// </summary>
		public GearAnimator Animator;
		private float currentAngle;
		private float currentVelocity;
		private Entity entity;
		private Vector2 entityCenter;
		private Vector2 entityPivot;
	}
	/// <summary>
	/// Base for motion profiles that produce a gear's angle and velocity from elapsed time. Every
	/// subclass needs a constructor taking only a Gear, since CreateFromJson builds animators by
	/// reflection through that signature.
	/// </summary>
	abstract class GearAnimator
	{
		public GearAnimator(Gear gear)
		{
			this.gear = gear;
		}
		
		public static GearAnimator CreateFromJson(LitJson.JsonData data, Gear gear)
		{
			// Resolves the nested class from its saved short name, e.g. "SlowDownAnimator" becomes
			// "CastlePeloisRoomPuzzle+SlowDownAnimator", the reflection form of a nested type;
			// LoadFromJson then fills in the fields.
			System.Type type = System.Type.GetType("CastlePeloisRoomPuzzle+" + data["Type"].ToString());
			GearAnimator result = type.GetConstructor(new System.Type[] { typeof(Gear) }).Invoke(new object[] { gear }) as GearAnimator;
			result.LoadFromJson(data);
			
			return result;
		}

		public abstract void Update(float deltaTime, out float angle, out float velocity);
		protected virtual void LoadFromJson(LitJson.JsonData data)
		{
			
		}
		public virtual LitJson.JsonData SaveToJson()
		{
			LitJson.JsonData data = new LitJson.JsonData();
			
			// Stores the runtime class's short name so CreateFromJson can find it again;
			// subclasses call this first and then add their own fields.
			data["Type"] = this.GetType().Name;
			
			return data;
		}
		
		protected readonly Gear gear;
	}
	//Вращение на заданный угол применяется для малой звезды
	class FixedAngleRotationAnimator : GearAnimator
	{
		/// <summary>
		/// Used by CreateFromJson: every field stays at its default until LoadFromJson runs.
		/// </summary>
		public FixedAngleRotationAnimator(Gear gear) : base(gear) { }
		/// <summary>
		/// Plans a three-stage move (accelerate, cruise, brake to zero) that ends exactly on
		/// designatedAngle, adding whole turns until the move is long enough.
		/// </summary>
		public FixedAngleRotationAnimator(Gear gear, float designatedAngle) : base(gear)
		{
			this.originAngle = gear.CurrentAngle;
			this.originVelocity = gear.CurrentVelocity;
			
			this.destinationAngle = designatedAngle;
			// Time to climb from the present velocity to cruising; velocityObtainingTime is the
			// time to brake from cruising to rest.
			float accelerationStopTime = (gear.CruisingVelocity - gear.CurrentVelocity) / gear.BaseAcceleration;
			float velocityObtainingTime = gear.CruisingVelocity / gear.BaseAcceleration;
			while (true)
			{
				float deltaAngle = this.destinationAngle - this.originAngle;
				float deltaAngleWhileAccelerating = gear.CurrentVelocity * accelerationStopTime + 0.5f * gear.BaseAcceleration
					* accelerationStopTime * accelerationStopTime;
				float deltaAngleWhileSlowingDown = gear.CruisingVelocity * velocityObtainingTime - 0.5f * gear.BaseAcceleration
					* velocityObtainingTime * velocityObtainingTime;
				
				// A target behind the origin, or too close to fit both ramps, is moved a full turn
				// ahead. With the small gear (cruise 45, acceleration 45) at rest at 0 and a
				// target of 90, each ramp covers 22.5, the 45 total fits, and cruising covers the
				// other 45 in 1 s, so the stages end at 1, 2 and 3 s. A target of 0 gives a delta
				// of 0, which fails, so it becomes 360.
				if (deltaAngle < 0 || deltaAngleWhileAccelerating + deltaAngleWhileSlowingDown > deltaAngle) {
					this.destinationAngle += 360;
					continue;
				}
				
				//Этап ускорения
				this.accelerationStopTime = accelerationStopTime;
				//Этап движения на крейсерской скорости
				float deltaAngleWhileCruising = deltaAngle - (deltaAngleWhileAccelerating + deltaAngleWhileSlowingDown);
				// The cruising time places the start of braking after acceleration, and totalTime
				// then adds the braking time.
				float cruisingTime = deltaAngleWhileCruising / gear.CruisingVelocity;
				this.slowDownStartTime = this.accelerationStopTime + cruisingTime;
				//Этап замедления
				this.totalTime = this.slowDownStartTime + velocityObtainingTime;
				//Общий таймер
				this.elapsedTime = 0.0f;
				
				break;
			}
		}
		
		/// <summary>
		/// True once elapsed time passes totalTime; the puzzle waits for this before it accepts
		/// clicks and before it starts the big gear's slowdown.
		/// </summary>
		public bool Finished { get { return this.finished; } }
		
		//0 - acceleration, 1 - cruising, 2 - slowing down
		private float GetDeltaAngle(int stage, float time)
		{
			float sqraredTime = time * time;
			// Stages 1 and 2 call the previous stage at its end time, so each stage adds only its
			// own segment and the curve joins without jumps. Any other stage number throws.
			if (stage == 0)
			{
				return this.originVelocity * time + 0.5f * gear.BaseAcceleration * sqraredTime;
			}
			else if (stage == 1)
			{
				float cruisingTime = time - this.accelerationStopTime;
				return GetDeltaAngle(0, this.accelerationStopTime) + gear.CruisingVelocity * cruisingTime;
			}
			else if (stage == 2)
			{
				float slowingDownTime = time - this.slowDownStartTime;
				float sqrredslowingDownTime = slowingDownTime * slowingDownTime;
				return GetDeltaAngle(1, this.slowDownStartTime) + gear.CruisingVelocity * slowingDownTime - 0.5f * gear.BaseAcceleration
					* sqrredslowingDownTime;
			}
			else
				throw new Exception();
		}
		
		public override void Update(float deltaTime, out float angle, out float velocity)
		{
			// These defaults report the destination at rest, which is what a finished animator
			// keeps returning.
			angle = this.destinationAngle;
			velocity = 0f;
			
			if (this.finished)
				return;
			
			elapsedTime += deltaTime;
			// Running past the plan ends it by snapping to the exact destination rather than
			// extrapolating; that destination may exceed 360 after turns added in the constructor.
			if (this.elapsedTime > this.totalTime)
			{
				this.elapsedTime = this.totalTime;
				angle = this.destinationAngle;
				velocity = 0.0f;
				this.finished = true;
				
				return;
			}
			
			// The stage is picked by comparing elapsed time with the two boundaries, and velocity
			// follows a trapezoid: rising from originVelocity, flat at cruising, then falling to
			// zero.
			if (this.elapsedTime < this.accelerationStopTime)
			{
				velocity = this.originVelocity + gear.BaseAcceleration * this.elapsedTime;
				angle = this.originAngle + GetDeltaAngle(0, this.elapsedTime);
			}
			else if (this.elapsedTime < this.slowDownStartTime)
			{
				velocity = gear.CruisingVelocity;
				angle = this.originAngle + GetDeltaAngle(1, this.elapsedTime);
			}
			else
			{
				float slowingDownTime = this.elapsedTime - this.slowDownStartTime;
				velocity = gear.CruisingVelocity - gear.BaseAcceleration * slowingDownTime;
				angle = this.originAngle + GetDeltaAngle(2, this.elapsedTime);
			}
		}
		
		/// <summary>
		/// The whole plan is restored, so a loaded move continues from ElapsedTime instead of being
		/// recomputed.
		/// </summary>
		protected override void LoadFromJson(LitJson.JsonData data)
		{
			this.originAngle = data["OriginAngle"].AsSingle();
			this.originVelocity = data["OriginVelocity"].AsSingle();
			this.destinationAngle = data["DestinationAngle"].AsSingle();
			this.accelerationStopTime = data["AccelerationStopTime"].AsSingle();
			this.slowDownStartTime = data["SlowDownStartTime"].AsSingle();
			this.totalTime = data["TotalTime"].AsSingle();
			this.elapsedTime = data["ElapsedTime"].AsSingle();
			this.finished = data["Finished"].AsBool();
		}
		public override LitJson.JsonData SaveToJson()
		{
			LitJson.JsonData data = base.SaveToJson();
			
			data["OriginAngle"] = (double)this.originAngle;
			data["OriginVelocity"] = (double)this.originVelocity;
			data["DestinationAngle"] = (double)this.destinationAngle;
			data["AccelerationStopTime"] = (double)this.accelerationStopTime;
			data["SlowDownStartTime"] = (double)this.slowDownStartTime;
			data["TotalTime"] = (double)this.totalTime;
			data["ElapsedTime"] = (double)this.elapsedTime;
			data["Finished"] = this.finished;
			
			return data;
		}
		
		private float originAngle;
		private float originVelocity;
		private float destinationAngle;
		private float accelerationStopTime;
		private float slowDownStartTime;
		private float totalTime;
		private float elapsedTime;
		private bool finished;
	}
	/// <summary>
	/// Ramps from the current velocity up to cruising speed, then keeps turning at that speed with
	/// no end.
	/// </summary>
	class InfiniteRotationAnimator : GearAnimator
	{
		public InfiniteRotationAnimator(Gear gear) : base(gear)
		{
			this.originAngle = gear.CurrentAngle;
			this.originVelocity = gear.CurrentVelocity;
			// Example: the big gear at rest accelerates for 90 / 90 = 1 s.
			this.accelerationStopTime = (gear.CruisingVelocity - gear.CurrentVelocity) / gear.BaseAcceleration;
			this.elapsedTime = 0.0f;
		}
		
		public override void Update(float deltaTime, out float angle, out float velocity)
		{
			if (!this.accelerationStopped)
			{
				this.elapsedTime += deltaTime;
				// The last accelerating frame is clamped to the ramp end, so the angle lands on
				// the ramp's end point before switching to steady turning.
				if (this.elapsedTime > this.accelerationStopTime)
				{
					this.elapsedTime = this.accelerationStopTime;
					this.accelerationStopped = true;
				}
				
				float squaredTime = this.elapsedTime * this.elapsedTime;
				
				velocity = this.originVelocity + gear.BaseAcceleration * this.elapsedTime;
				angle = this.originAngle + this.originVelocity * this.elapsedTime + 0.5f * gear.BaseAcceleration * squaredTime;
			}
			else
			{
				velocity = gear.CruisingVelocity;
				// After the ramp the angle advances from the gear's present angle rather than from
				// originAngle, growing by cruising speed times each frame's time without limit.
				angle = gear.CurrentAngle + gear.CruisingVelocity * deltaTime;
			}
		}
		
		protected override void LoadFromJson(LitJson.JsonData data)
		{
			this.originAngle = data["OriginAngle"].AsSingle();
			this.originVelocity = data["OriginVelocity"].AsSingle();
			this.accelerationStopTime = data["AccelerationStopTime"].AsSingle();
			this.elapsedTime = data["ElapsedTime"].AsSingle();
			this.accelerationStopped = data["AccelerationStopped"].AsBool();
		}
		public override LitJson.JsonData SaveToJson()
		{
			LitJson.JsonData data = base.SaveToJson();
		
			data["OriginAngle"] = (double)this.originAngle;
			data["OriginVelocity"] = (double)this.originVelocity;
			data["AccelerationStopTime"] = (double)this.accelerationStopTime;
			data["ElapsedTime"] = (double)this.elapsedTime;
			data["AccelerationStopped"] = this.accelerationStopped;
			
			return data;
		}
		
		private float originAngle;
		private float originVelocity;
		private float accelerationStopTime;
		private float elapsedTime;
		private bool accelerationStopped;
	}
	/// <summary>
	/// Brakes from the current velocity to rest at the gear's base acceleration, then holds the
	/// angle.
	/// </summary>
	class SlowDownAnimator : GearAnimator
	{
		public SlowDownAnimator(Gear gear) : base(gear)
		{
			this.originAngle = gear.CurrentAngle;
			this.originVelocity = gear.CurrentVelocity;
			// Example: the big gear cruising at 90 with acceleration 90 stops after 1 s, having
			// turned a further 90 × 1 − 0.5 × 90 × 1 = 45.
			this.slowDownStopTime = gear.CurrentVelocity / gear.BaseAcceleration;
			this.elapsedTime = 0.0f;
		}
		
		public bool Finished { get { return this.finished; } }
		
		public override void Update(float deltaTime, out float angle, out float velocity)
		{
			if (!finished)
			{
				this.elapsedTime += deltaTime;
				// Clamping at the stop time makes velocity exactly zero and sets Finished in that
				// same frame.
				if (this.elapsedTime > this.slowDownStopTime)
				{
					this.elapsedTime = this.slowDownStopTime;
					
					this.finished = true;
				}
				
				float squaredTime = this.elapsedTime * this.elapsedTime;
				
				velocity = this.originVelocity - gear.BaseAcceleration * this.elapsedTime;
				angle = this.originAngle + this.originVelocity * this.elapsedTime - 0.5f * gear.BaseAcceleration * squaredTime;
			}
			else
			{
				velocity = 0.0f;
				angle = gear.CurrentAngle;
			}
		}
		
		protected override void LoadFromJson(LitJson.JsonData data)
		{
			this.originAngle = data["OriginAngle"].AsSingle();
			this.originVelocity = data["OriginVelocity"].AsSingle();
			this.slowDownStopTime = data["SlowDownStopTime"].AsSingle();
			this.elapsedTime = data["ElapsedTime"].AsSingle();
			this.finished = data["Finished"].AsBool();
		}
		public override LitJson.JsonData SaveToJson()
		{
			LitJson.JsonData data = base.SaveToJson();
			
			data["OriginAngle"] = (double)this.originAngle;
			data["OriginVelocity"] = (double)this.originVelocity;
			data["SlowDownStopTime"] = (double)this.slowDownStopTime;
			data["ElapsedTime"] = (double)this.elapsedTime;
			data["Finished"] = this.finished;
			
			return data;
		}
		
		private float originAngle;
		private float originVelocity;
		private float slowDownStopTime;
		private float elapsedTime;
		private bool finished;
	}
	
	//RandomMain = random element from {0; 2; 4; 6}
	//RandomSide = random element from {1; 3; 5; 7}
	//Opposite = opposite of the previous element
	enum MoonType
	{
		RandomMain = 0,
		RandomSide = 1,
		Opposite = 2
	}
	private Gear bigCircle;
	private Gear smallCircle;
	/// <summary>
	/// Set once all moons are placed; it gates the puzzle UI and the one-time Reset in Update.
	/// </summary>
	private bool puzzleStarted;
	private bool solved;
	/// <summary>
	/// Set when the big gear starts braking after a correct click and cleared by the next correct
	/// or wrong click or by Reset; clicks are refused while that braking runs.
	/// </summary>
	private bool showcaseStopping;
	/// <summary>
	/// Entry i gives the kind of moon expected for the i-th click in clickSequence.
	/// </summary>
	private readonly MoonType[] etalonSequence = {
		MoonType.RandomMain, MoonType.Opposite, MoonType.RandomMain, MoonType.Opposite, MoonType.RandomSide, MoonType.Opposite,
		MoonType.RandomSide, MoonType.Opposite };
	/// <summary>
	/// Even moon indices; membership decides whether a click counts as RandomMain or RandomSide.
	/// </summary>
	private readonly List<int> mainMoons = new List<int>(new int[] { 0, 2, 4, 6 });
	/// <summary>
	/// Origins the circle entities are moved to in the constructor, before the gears read their
	/// centers.
	/// </summary>
	private Vector2 BigCirclePos = new Vector2(320f, 233f);
	private Vector2 SmallCirclePos = new Vector2(438f, 293f);
	//Массив номеров луны в последовательности, которая задается игроком
	private readonly List<int> clickSequence = new List<int>();

	/// <summary>
	/// Resets both circles to rotation 0 at a fixed origin and size before creating the gears; the
	/// order matters because each Gear reads its center from the bounds. Big gear: cruise 90,
	/// acceleration 90, centered pivot. Small gear: cruise 45, acceleration 45, off-center pivot
	/// (0.32, 0.53).
	/// </summary>
	public CastlePeloisRoomPuzzle(Location location) : base(location)
	{
		Entity big = GetEntity("BigCircle");
		big.LocationAppearence.Rotation = 0;
		FlatBounds bounds = big.LocationAppearence.Bounds;
		bounds.SetOriginSize(BigCirclePos, new Vector2(377f, 377f));
		big.LocationAppearence.Bounds = bounds;

		Entity smallEn = GetEntity("SmallCircle");
		smallEn.LocationAppearence.Rotation = 0;
		bounds = smallEn.LocationAppearence.Bounds;
		bounds.SetOriginSize(SmallCirclePos, new Vector2(224f, 242f));
		smallEn.LocationAppearence.Bounds = bounds;
		this.bigCircle = new Gear(90f, 1.0f, GetEntity("BigCircle"), new Vector2(0.5f, 0.5f));
		this.smallCircle = new Gear(45f, 1.0f, GetEntity("SmallCircle"), new Vector2(0.32f, 0.53f));
	}

	/// <summary>
	/// Only Moon0, Moon2 and Moon6 are checked to decide that the puzzle is ready.
	/// </summary>
	private bool AllElementsPlaced()
	{
		return GetEntity("Moon0").LocationAppearence.Enabled && GetEntity("Moon2").LocationAppearence.Enabled &&
			GetEntity("Moon6").LocationAppearence.Enabled;
	}

	private bool ShowcaseStopped()
	{
		// Only the big gear is checked. It counts as stopped only when its animator is a
		// SlowDownAnimator that has finished, so a spinning animator or none reads as moving.
		foreach (Gear gear in new Gear[] { bigCircle })
		{
			SlowDownAnimator animator = gear.Animator as SlowDownAnimator;
			if (animator == null || !animator.Finished)
				return false;
		}
		return true;
	}
	/// <summary>
	/// Clicks are refused until the moons are placed, while the small gear is still turning to a
	/// fixed angle, and during the big gear's braking.
	/// </summary>
	private bool MoonClickAllowed()
	{
		if (!AllElementsPlaced())
			return false;
			
		FixedAngleRotationAnimator animator = smallCircle.Animator as FixedAngleRotationAnimator;
		if (animator != null && !animator.Finished)
			return false;
		
		//Do not allow clicking when the showcase is stopping
		if (showcaseStopping && !ShowcaseStopped())
			return false;
		
		return true;
	}
	
	//Returns true if the sequence is correct (no errors), false otherwise
	private bool CheckSequence()
	{
		// Проверка на одинаковые элементы
		for (int i = 0; i < clickSequence.Count; i++)
		{
			// A later copy of the same moon fails the check, so each moon may be clicked only
			// once.
			if (clickSequence.LastIndexOf(clickSequence[i]) != i)
				return false;
			
			// The list is checked as a prefix, so partial input passes while it still matches; for
			// example 2, 6, 0, 4, 1, 5, 3, 7 passes all eight entries.
			if (etalonSequence[i] == MoonType.RandomMain && mainMoons.IndexOf(clickSequence[i]) < 0)
				return false;
			
			if (etalonSequence[i] == MoonType.RandomSide && mainMoons.IndexOf(clickSequence[i]) >= 0)
				return false;
			
			// Opposite means the same index modulo 4 as the previous click, which without repeats
			// pairs 0–4, 1–5, 2–6 and 3–7; at index 0 it always fails.
			if (etalonSequence[i] == MoonType.Opposite)
				if (i < 1 || (clickSequence[i] % 4 != clickSequence[i - 1] % 4))
					return false;
		}
		return true;
	}
	
	//Подсвечивает кружки в соответствии с порядком их нажатия
	//последний - красным, если последовательность не верна, или жёлтым иначе
	//остальные - синим
	private void UpdateHighliting()
	{
		// Indexed by moon number; a null entry means no glow.
		string[] colors = new string[8];
		// Every click except the last is marked blue; the last is coloured below.
		for (int i = 0; i < clickSequence.Count - 1; i++)
			colors[clickSequence[i]] = "Blue";
		
		bool isSequenceCorrect = CheckSequence();
		
		if (clickSequence.Count > 0)
			colors[clickSequence[clickSequence.Count - 1]] = (!isSequenceCorrect) ? "Red" : "Yellow";
		
		for (int i = 0; i < 8; i++)
		{
			Entity entity = GetEntity("Moon" + i + "Glow");
			HOGFramework.model.entity.LocationAppearence appearence = entity.LocationAppearence;
			
			// Each glow is switched off unless its moon has a colour, so an empty sequence removes
			// every highlight; the graphic's file name is built from the colour word.
			appearence.Enabled = !string.IsNullOrEmpty(colors[i]);
			if (!string.IsNullOrEmpty(colors[i]))
				appearence.GraphicsURL = "Game/CastlePeloisRoomPuzzle/Glow" + colors[i] + ".ani";
		}
	}
	
	/// <summary>
	/// Reacts only to entities whose ID is "Moon" plus one character; the length check excludes the
	/// MoonNGlow entities.
	/// </summary>
	public override bool EntityMouseDown(Entity entity)
	{
		if (!MoonClickAllowed())
			return base.EntityMouseDown(entity);
		
		if (entity.ID.StartsWith("Moon") && entity.ID.Length == 5)
		{
			// The fifth character is the moon index, 0 to 7.
			int n = Convert.ToInt32(entity.ID.Substring(4, 1));
			clickSequence.Add(n);
			
			if (CheckSequence())
			{
				// A correct click turns the small gear to 90 − n × 45 (moon 3 gives −45, which the
				// animator raises by whole turns until far enough ahead), spins the big gear up
				// again and cancels any pending braking.
				smallCircle.Animator = new FixedAngleRotationAnimator(smallCircle, 90 - n * 45);
				bigCircle.Animator = new InfiniteRotationAnimator(bigCircle);
				
				showcaseStopping = false;
			}
			
			// Runs after both outcomes, so a wrong click glows red until the button is released.
			UpdateHighliting();
		}
		
		return base.EntityMouseDown(entity);
	}
	
	public override bool EntityMouseUp(Entity entity)
	{
		if (!MoonClickAllowed())
			return base.EntityMouseUp(entity);
		
		if (entity.ID.StartsWith("Moon") && entity.ID.Length == 5)
		{	//Is moon
			// A wrong sequence is discarded only on release, after the red glow was shown, and
			// both gears go back to spinning freely.
			if (!CheckSequence())
			{
				clickSequence.Clear();
				UpdateHighliting();
				
				smallCircle.Animator = new InfiniteRotationAnimator(smallCircle);
				bigCircle.Animator = new InfiniteRotationAnimator(bigCircle);
				showcaseStopping = false;
			}
		}
		return base.EntityMouseUp(entity);
	}
	/// <summary>
	/// The puzzle UI is switched on by Update once the moons are placed.
	/// </summary>
	public override bool ShowPuzzleUIAutomatically()
	{
		return false;
	}
	/// <summary>
	/// Clears the input and glows and sets both gears spinning; Update also calls this once when
	/// the puzzle starts.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		
		this.clickSequence.Clear();
		UpdateHighliting();
		
		bigCircle.Animator = new InfiniteRotationAnimator(bigCircle);
		smallCircle.Animator = new InfiniteRotationAnimator(smallCircle);
		
		showcaseStopping = false;
	}
	/// <summary>
	/// Update also reaches this on a full correct sequence; clearing clickSequence keeps that check
	/// from firing again.
	/// </summary>
	public override void Skip()
	{
		base.Skip();
		
		this.clickSequence.Clear();
		UpdateHighliting();
		
		solved = true;
		LocationVC.PlayAnimation("Open");
	}
	public override Hint Hint()
	{
		// A hint is given only while the moons are placed and the puzzle is unsolved; otherwise
		// the base hint is used.
		if (!(!AllElementsPlaced() || solved))
			return new Hint("$Clicking the correct moon illuminates it and starts the clock hands to move and then stop. By entering the correct sequence of moons I can solve the puzzle.$");
		return base.Hint();
	}
	
	public override void Activate()
	{
		base.Activate();
	}
	
	public override void Update()
	{
		base.Update();

		PuzzleVC locationVC = LocationVC as PuzzleVC;
		// The UI is kept on exactly between start and solution, and is toggled only when its state
		// differs.
		bool puzzleUIShouldBeEnabled = puzzleStarted && (!solved);
		
		if (puzzleUIShouldBeEnabled && !locationVC.PuzzleUIEnabled)
			locationVC.EnablePuzzleUI();
		if (!puzzleUIShouldBeEnabled && locationVC.PuzzleUIEnabled)
			locationVC.DisablePuzzleUI();
		
		// One-time start once the moons are placed: Reset sets the gears spinning, the
		// ToPeloisRoom exit is hidden, and puzzleStarted keeps this from repeating.
		if (AllElementsPlaced() && !puzzleStarted)
		{
			Reset();
			Location.Entities["ToPeloisRoom"].LocationAppearence.Performance.Enabled = false;
			Location.Entities["ToPeloisRoom"].LocationAppearence.Enabled = false;
			
			puzzleStarted = true;
		}
		
		//Correct and input has stopped and the gears have stopped too
		if (clickSequence.Count == 8 && CheckSequence() && showcaseStopping && ShowcaseStopped())
			Skip();
		
		// Gears move after the solve check, and an animator assigned below takes effect on the
		// next frame.
		this.bigCircle.Update(Time.deltaTime);
		this.smallCircle.Update(Time.deltaTime);
		
		FixedAngleRotationAnimator animator = this.smallCircle.Animator as FixedAngleRotationAnimator;
		// When the small gear reaches its target, the big gear starts braking; showcaseStopping
		// stops this from replacing the animator again every frame.
		if (animator != null && animator.Finished && !showcaseStopping)
		{
			bigCircle.Animator = new SlowDownAnimator(bigCircle);
			showcaseStopping = true;
		}
	}
	
	/// <summary>
	/// Each part is restored only if its key is present, and missing flags default to false;
	/// ClickSequence entries are parsed from their text form.
	/// </summary>
	public override void LoadFromJson(LitJson.JsonData data)
	{
		base.LoadFromJson(data);
		
		if (data.Exists("BigCircle"))
			bigCircle.LoadFromJson(data["BigCircle"], Location.Entities);
		
		if (data.Exists("SmallCircle"))
			smallCircle.LoadFromJson(data["SmallCircle"], Location.Entities);
		
		if (data.Exists("ClickSequence"))
		{
			clickSequence.Clear();
			for (int i = 0; i < data["ClickSequence"].Count; i++)
				clickSequence.Add(Convert.ToInt32(data["ClickSequence"][i].ToString()));
		}
		
		this.puzzleStarted = data.AsBool("PuzzleStarted", false);
		this.solved = data.AsBool("Solved", false);
		this.showcaseStopping = data.AsBool("ShowcaseStopping", false);
	}

	/// <summary>
	/// Writes the same keys LoadFromJson reads, including each gear's animator state.
	/// </summary>
	public override LitJson.JsonData SaveToJson()
	{
		LitJson.JsonData data = base.SaveToJson();
		
		data["BigCircle"] = this.bigCircle.SaveToJson();
		data["SmallCircle"] = this.smallCircle.SaveToJson();
		
		data["ClickSequence"] = new LitJson.JsonData(LitJson.JsonType.Array);
		for (int i = 0; i < clickSequence.Count; i++)
			data["ClickSequence"].Add(clickSequence[i]);
		
		data["PuzzleStarted"] = this.puzzleStarted;
		data["Solved"] = this.solved;
		data["ShowcaseStopping"] = this.showcaseStopping;
		
		return data;
	}
}

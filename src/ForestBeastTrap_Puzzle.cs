/*
 * Runs a gear puzzle in which the player drags Gear01 to Gear09 onto a 50-unit grid and then pulls
 * the lever to test whether motion from the driven start gear reaches the end gear. StartMovement,
 * Update and StopMovement handle dragging, and on release CheckAndPlaceGear either snaps the gear
 * to a cell or sends it back. StartTest walks the meshing gears breadth-first from "Begin". Each
 * gear it reaches gets the opposite direction and a speed scaled by the radius ratio. Update then
 * spins the gears for 3.5 seconds, after which StopTesting either solves the puzzle through Skip
 * or clears the rotations. Every step shares the gears table (keys "Begin", "End", "1" to "9") and
 * the radiuses table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FlatFramework;
using LitJson;
using HOGFramework.Constants;
using HOGFramework.model;
using HOGFramework.model.entity;


public class ForestBeastTrap_Puzzle : PuzzleScript
{	
	#region Constants
	
	/// <summary>
	/// Holds one gear's state for a test run: spin direction (+1 or -1 when reached, 0 when not),
	/// speed Phi, the gear that drove it and the gears it drives.
	/// </summary>
	public class Gear
	{
		#region Members
		public int Direction;
		public float Phi;
		/// <summary>
		/// ProcessGear skips a gear's own parent, so a driven gear does not count its driver as a
		/// second path.
		/// </summary>
		public Gear ParentGear;
		public List<Gear> AffectedGears = new List<Gear>();
		#endregion
			
		#region Member fields
		private Entity entity;
		public float Angle;
		public Vector2 Center;
		#endregion
		
		#region Members properties
		
		/// <summary>
		/// Setting Entity also copies the bounds centre into Center, so gears built in FillGears
		/// start with correct centres; later moves must update Center by hand.
		/// </summary>
		public Entity Entity {
			get { return this.entity; }
			set { 
				this.entity = value;
				this.Center = this.entity.LocationAppearence.Bounds.Center;
			}
		}
		#endregion
	}
	/// <summary>
	/// Speed given to the Begin gear; every other gear the test reaches gets its speed from this
	/// through radius ratios.
	/// </summary>
	private const float MAIN_GEAR_SPEED = 102f;
	
	/// <summary>
	/// Two gears mesh when their centre distance is within this amount of the sum of their radii.
	/// </summary>
	private const float ACCEPTABLE_DELTA = 7f;
	#endregion
	
	#region Member fields
	public bool IsTesting = false;
	public bool IsMoving = false;
	private float testTime = 0;	
	/// <summary>
	/// Radius per entity ID, used for the meshing test and the overlap test; it also covers Gold01
	/// and Gold02, which cannot be dragged.
	/// </summary>
	public Dictionary<string, float> radiuses;
	/// <summary>
	/// Reset passes these to OriginSize as the origin corner, not as centres.
	/// </summary>
	public Dictionary<string, Vector2> startingPositions;
	public Dictionary<string, Vector2> startingSizes;
	
	private Dictionary<string, Gear> gears;
	/// <summary>
	/// Every gear reached in the current test; a second path into one of these ends the test.
	/// </summary>
	private List<Gear> affectedGears;
	/// <summary>
	/// Gears waiting to be processed, which gives the breadth-first order.
	/// </summary>
	private Queue<Gear> checkingQueue;
	private Gear movingGear = null;
	/// <summary>
	/// Centre at pickup, restored when the drop spot is invalid.
	/// </summary>
	private Vector2 movingGearCenter;
	/// <summary>
	/// Last mouse position in the location's local space; Update moves the gear by the change since
	/// this value.
	/// </summary>
	private Vector3 startMousePosition;
	#endregion
	
	#region Methods
	
	public ForestBeastTrap_Puzzle(Location location) : base(location)
	{
	}
	
	private float Distance(Vector2 pt1, Vector2 pt2) {
		return Mathf.Sqrt((pt1.x - pt2.x) * (pt1.x - pt2.x) + (pt1.y - pt2.y) * (pt1.y - pt2.y));
	}
	
	private bool IsBetween(float val, float a, float b) {
		return (val >= a) && (val <= b);
	}
	
	public override void Awake()
	{
		base.Awake();
		
		this.radiuses = new Dictionary<string, float>() {
			{ "Gold02", 45 },		
			{ "Gear01", 75 },
			{ "Gear02", 60 },
			{ "Gear03", 45 },
			{ "Gear04", 35 },
			{ "Gear05", 60 },
			{ "Gear06", 60 },
			{ "Gear07", 45 },
			{ "Gear08", 45 },
			{ "Gear09", 35 },
			{ "Gold01", 35 },
		};
		this.startingPositions = new Dictionary<string, Vector2>() {
			{ "Gear01", new Vector2(214f, 441f) },
			{ "Gear02", new Vector2(528f, 205f) },
			{ "Gear03", new Vector2(797f, 220f) },
			{ "Gear04", new Vector2(154f, 382f) },
			{ "Gear05", new Vector2(327f, 554f) },
			{ "Gear06", new Vector2(630f, 356f) },
			{ "Gear07", new Vector2(497f, 520f) },
			{ "Gear08", new Vector2(893f, 269f) },
			{ "Gear09", new Vector2(901f, 181f) },
		};
		this.startingSizes = new Dictionary<string, Vector2>() {
			{ "Gear01", new Vector2(162f, 162f) },
			{ "Gear02", new Vector2(134f, 134f) },
			{ "Gear03", new Vector2(99f,  103f) },
			{ "Gear04", new Vector2(82f,   80f) },
			{ "Gear05", new Vector2(134f, 134f) },
			{ "Gear06", new Vector2(134f, 134f) },
			{ "Gear07", new Vector2(99f,  103f) },
			{ "Gear08", new Vector2(99f,  103f) },
			{ "Gear09", new Vector2(82f,   80f) },
		};
		this.FillGears();
		((PuzzleVC)this.LocationVC).EnablePuzzleUI();
	}
	
	private void FillGears() {
		if(this.gears == null) {
			this.gears = new Dictionary<string, Gear>();
		}
		// Returns early when the gears already exist; Reset sets gears to null first so that the
		// gears are rebuilt.
		if(this.gears.ContainsKey("Begin")) {
			return;
		}
		// Begin and End are the fixed Gold02 and Gold01 entities; keys "1" to "9" map to Gear01 to
		// Gear09 through the "00" format.
		this.gears.Add("Begin", new Gear { Entity = this.Location.Entities["Gold02"] });
		this.gears.Add("End", new Gear { Entity = this.Location.Entities["Gold01"] });
		for(int i = 1; i < 10; ++i) {
			this.gears.Add(i.ToString(), new Gear { Entity = this.Location.Entities["Gear" + i.ToString("00")] });
		}
	}
	
	/// <summary>
	/// Each newly reached meshing gear is queued, marked, reversed and given speed Phi * rGear /
	/// rOther; Begin (radius 45, speed 102) meshing Gear01 (radius 75) gives Gear01 speed 61.2 in
	/// direction -1. Returns false when a meshing gear was already reached, and then StartTest
	/// stops.
	/// </summary>
	private bool ProcessGear(Gear gear) {
		foreach(var currGear in this.gears.Values) {
			if(gear == currGear) {
				continue;
			}
			var distance = Distance(currGear.Center, gear.Center);
			// With radii 45 and 75 the sum is 120, so centres from 113 to 127 apart count as
			// meshing.
			if(IsBetween(distance, (this.radiuses[gear.Entity.ID] + this.radiuses[currGear.Entity.ID]) - ACCEPTABLE_DELTA, (this.radiuses[gear.Entity.ID] + this.radiuses[currGear.Entity.ID]) + ACCEPTABLE_DELTA) && (gear.ParentGear != currGear)) {
				if(this.affectedGears.Contains(currGear)) {
					return false;
				}
				gear.AffectedGears.Add(currGear);
				this.checkingQueue.Enqueue(currGear);
				this.affectedGears.Add(currGear);
				currGear.ParentGear = gear;
				currGear.Direction = -gear.Direction;
				currGear.Phi = gear.Phi * this.radiuses[gear.Entity.ID] / this.radiuses[currGear.Entity.ID];
			}
		}
		return true;
	}
	
	/// <summary>
	/// Direction and Phi go to 0, so gears the next test does not reach stay still in Update; Angle
	/// is left as it is.
	/// </summary>
	private void ClearGearsState() {
		foreach(var gear in this.gears.Values) {
			gear.AffectedGears.Clear();
			gear.ParentGear = null;
			gear.Phi = 0;
			gear.Direction = 0;
		}
	}
	
	private void StartTest() {
		this.checkingQueue = new Queue<Gear>();
		this.affectedGears = new List<Gear>();
		this.ClearGearsState();
		this.gears["Begin"].Direction = 1;
		this.gears["Begin"].Phi = MAIN_GEAR_SPEED;
		this.gears["Begin"].Angle = 0f;
		this.checkingQueue.Enqueue(this.gears["Begin"]);
		bool res = true;
		while(res && this.checkingQueue.Count > 0) {
			var currGear = checkingQueue.Dequeue();
			res &= this.ProcessGear(currGear);
		}
		// The test spins only if no gear was reached twice; IsMoving is cleared either way.
		this.IsTesting = res;
		this.IsMoving = false;
		if(IsTesting) {
			this.LocationVC.PlayAnimation("Action");
			// Action02 plays only when End was reached, because gears the test does not reach keep
			// Phi 0.
			if(gears["End"].Phi > 0) {
				this.LocationVC.PlayAnimation("Action02");
			}
		}
	}
	
	private void CheckAndPlaceGear() {
		// Snaps to the nearest cell of a 50-unit grid with its origin at (197, 223); a centre of
		// (420, 330) gives cell (4, 2), which is placed at (397, 323).
		var cell = new Vector2(Mathf.RoundToInt((this.movingGear.Entity.LocationAppearence.Bounds.Center.x - 197f) * 0.02f),
		                          Mathf.RoundToInt((this.movingGear.Entity.LocationAppearence.Bounds.Center.y - 223f) * 0.02f));
		// A result of true means an invalid drop; the first check is for cells outside 0 to 15 by
		// 0 to 8.
		bool result = (cell.x < 0) || (cell.y < 0) || (cell.x > 15) || (cell.y > 8);
		if(!result) {
			foreach(var gear in this.gears.Values) {
				if(gear == this.movingGear) {
					continue;
				}
				// The drop is also invalid when the cell centre is closer to another gear than the
				// sum of their radii minus 5.
				if(Distance(gear.Center, new Vector2(cell.x * 50 + 197, cell.y * 50 + 223)) < (this.radiuses[gear.Entity.ID] + this.radiuses[this.movingGear.Entity.ID] - 5f)) {
					result = true;
					break;
				}
			}
		}
		// Center is updated in both branches so the next test uses the gear's real position.
		if(result) {
			AudioManager.Instance.PlaySound("Game/ForestBeastTrap_Puzzle/Sounds/124_WrongPlace.ogg");
			var bounds = this.movingGear.Entity.LocationAppearence.Bounds;
			bounds.Center = this.movingGearCenter;
			this.movingGear.Entity.LocationAppearence.Bounds = bounds;
			this.movingGear.Center = this.movingGearCenter;
		}
		else {
			AudioManager.Instance.PlaySound("Game/ForestBeastTrap_Puzzle/Sounds/124_MetalClick.ogg", Sound.Volume.Full, Sound.Pan.Center, null);
			var bounds = this.movingGear.Entity.LocationAppearence.Bounds;
			bounds.Center = new Vector2(cell.x * 50 + 197, cell.y * 50 + 223);
			this.movingGear.Entity.LocationAppearence.Bounds = bounds;
			this.movingGear.Center = bounds.Center;
		}
	}
	
	private void StopMovement() {
		// Every MouseUp handler calls this, so it acts only when a drag is running.
		if(this.IsMoving) {
			this.CheckAndPlaceGear();
			this.IsMoving = false;
		}
	}
	
	private void StopTesting() {
		this.IsTesting = false;
		this.testTime = 0;
		// If End turned during the test the puzzle is solved, and the rotations are not reset.
		if(gears["End"].Phi > 0) {
			this.Skip();
			return;
		}
		// Otherwise every gear goes back to zero rotation about its current centre.
		foreach(var gear in this.gears.Values) {
			gear.Angle = 0f;
			Vector2 botLeft;
			Vector2 size;
			float rotation;
			var app = gear.Entity.LocationAppearence;
			Body.TSRPToTSR(gear.Center, Vector2.one, gear.Angle, new Vector2(.5f, .5f), app.Bounds.Size, out botLeft, out size, out rotation);
			app.Bounds = 
				FlatBounds.OriginSize(botLeft, app.Bounds.Size);
			app.Rotation = rotation;
		}
	}
	
	#region Input
	
	private void StartMovement(string gearName) {
		// Dragging is ignored while a test is spinning.
		if(this.IsTesting) {
			return;
		}
		AudioManager.Instance.PlaySound("Game/ForestBeastTrap_Puzzle/Sounds/124_PickUp.ogg");
		this.IsMoving = true;
		this.movingGear = this.gears[gearName];
		this.movingGearCenter = this.movingGear.Entity.LocationAppearence.Bounds.Center;
		this.startMousePosition = this.LocationVC.transform.worldToLocalMatrix.MultiplyPoint3x4(CameraController.WorldMousePosition);
	}
	
	public void Gear01_MouseDown() { this.StartMovement("1"); }

	public void Gear01_MouseUp() { this.StopMovement(); }

	public void Gear02_MouseDown() { this.StartMovement("2"); }

	public void Gear02_MouseUp() { this.StopMovement(); }

	public void Gear03_MouseDown() { this.StartMovement("3"); }

	public void Gear03_MouseUp() { this.StopMovement(); }

	public void Gear04_MouseDown() { this.StartMovement("4"); }

	public void Gear04_MouseUp() { this.StopMovement(); }

	public void Gear05_MouseDown() { this.StartMovement("5"); }

	public void Gear05_MouseUp() { this.StopMovement(); }

	public void Gear06_MouseDown() { this.StartMovement("6"); }

	public void Gear06_MouseUp() { this.StopMovement(); }

	public void Gear07_MouseDown() { this.StartMovement("7"); }

	public void Gear07_MouseUp() { this.StopMovement(); }

	public void Gear08_MouseDown() { this.StartMovement("8"); }

	public void Gear08_MouseUp() { this.StopMovement(); }

	public void Gear09_MouseDown() { this.StartMovement("9"); }

	public void Gear09_MouseUp() { this.StopMovement(); }
	
	public void LeverWheel_MouseDown() {
		if(!this.IsTesting)
			this.StartTest();
	}
	
	#endregion
	
	public override void Update()
	{
		base.Update();
		if(this.IsTesting)
		{
			foreach(var gear in this.gears.Values)
			{
				// Each frame a gear turns by Direction * Phi * deltaTime, so Begin turns about
				// 2.04 in a 20 ms frame; gears with Direction 0 do not turn.
				gear.Angle += gear.Direction * gear.Phi * Time.deltaTime;
				Vector2 botLeft;
				Vector2 size;
				float rotation;
				var app = gear.Entity.LocationAppearence;
				Body.TSRPToTSR(gear.Center, Vector2.one, gear.Angle, new Vector2(.5f, .5f), app.Bounds.Size, out botLeft, out size, out rotation);
				app.Bounds = 
					FlatBounds.OriginSize(botLeft, app.Bounds.Size);
				app.Rotation = rotation;
			}
			
			this.testTime += Time.deltaTime;
			
			if(this.testTime >= 3.5f)
			{
				this.StopTesting();
			}
		}
		else if(this.IsMoving)
		{
			Vector3 newMousePosition = this.LocationVC.transform.worldToLocalMatrix.MultiplyPoint3x4(CameraController.WorldMousePosition);
			var bounds = this.movingGear.Entity.LocationAppearence.Bounds;
			// The gear follows the mouse delta, but Center stays at the old spot until
			// CheckAndPlaceGear runs on release.
			bounds.Center = new Vector2(bounds.Center.x + newMousePosition.x - this.startMousePosition.x, bounds.Center.y + newMousePosition.y - this.startMousePosition.y);
			this.startMousePosition = newMousePosition;
			this.movingGear.Entity.LocationAppearence.Bounds = bounds;
		}
	}

	public override bool ExitAllowed() {
		return base.ExitAllowed() || Location.MetaProperties.ContainsKey("PuzzleSolved");
	}

	public override void Skip()
	{
		base.Skip();
		// Setting PuzzleSolved lets ExitAllowed allow leaving.
		Location.MetaProperties["PuzzleSolved"] = "1";
		AudioManager.Instance.PlaySound(Sound.ItemReward);
		this.Close();
	}

	public override void Close() {
		((PuzzleVC)LocationVC).DisablePuzzleUI();
		base.Close();
	}

	public override void Reset() {
		base.Reset();
		// Nothing is reset while a test or a drag is running.
		if(IsTesting || IsMoving) {
			return;
		}
		ClearGearsState();
		// Only Gear01 to Gear09 are listed here, so Gold01 and Gold02 keep their bounds.
		foreach(var keyVal in startingPositions) {
			Location.Entities[keyVal.Key].LocationAppearence.Rotation = 0;
			Location.Entities[keyVal.Key].LocationAppearence.Bounds = 
				FlatBounds.OriginSize(keyVal.Value, startingSizes[keyVal.Key]);
		}
		// Rebuilding the gears re-reads each entity's new bounds into Center.
		this.gears = null;
		FillGears();
	}
	
	public override Hint Hint() {
		var res = base.Hint();
		// If the base class gives no hint, the hint points at Gold01.
		if(res == null) {
			res = new Hint("$Make this gear move.$", new Hint.EntityPosition(Location.Entities["Gold01"]));
		}
		return res;
	}

	#endregion
}

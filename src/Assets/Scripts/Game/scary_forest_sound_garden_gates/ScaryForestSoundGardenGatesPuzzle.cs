/*
 * A puzzle of sixteen disks, each carrying six coloured dots placed evenly around its rim. A click
 * on a disk turns it by 30 degrees. Dragging it more than 25 units lifts it, and dropping it on a
 * disk of nearly equal radius swaps their dots, angle and graphics. Each "Glow_" entity lies
 * between two disks and lights when the dots of both disks nearest to it share a colour; once
 * every glow is lit, the puzzle solves itself through Skip. The live `circles` array, a snapshot
 * used by Reset, and the press and drag indices are shared by all the handlers and are saved to
 * JSON.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using HOGFramework;
using HOGFramework.model;
using FlatFramework;
using LitJson;

public class ScaryForestSoundGardenGatesPuzzle : PuzzleScript
{
	/// <summary>
	/// Deep copies taken in the constructor. Reset copies from these again, so play never changes
	/// the snapshot.
	/// </summary>
	private Circle[] startingCirclesState;
	private Circle[] circles;

	/// <summary>
	/// Index of the pressed disk, or -1 for none. `cursorCircle` becomes that same index only once
	/// the drag passes 25 units, and from then on it marks the lifted disk.
	/// </summary>
	private int mouseDownCircle = -1;
	private int cursorCircle = -1;
	private Vector2 mouseDownPosition;
	private bool solved;

	private readonly DotColor red = DotColor.Red;
	private readonly DotColor pink = DotColor.Pink;
	private readonly DotColor green = DotColor.Green;
	private readonly DotColor aqua = DotColor.Aqua;
	private readonly DotColor yellow = DotColor.Yellow;
	private readonly DotColor blue = DotColor.Blue;

	/// <summary>
	/// Wraps one disk entity and its highlight entity. It keeps the disk's home centre, dot colours
	/// and rotation, and copies them onto the entity in Update.
	/// </summary>
	private class Circle
	{
		private readonly Vector2 CENTER_PIVOT = new Vector2(0.5f, 0.5f);

		private Entity entity;
		private Entity highlightEntity;
		private Vector2 entityCenter;
		private float radius;
		private List<DotColor> dots;
		private string graphicsUrl;

		/// <summary>
		/// Rotation in degrees. Clicks change it in 30 degree steps, and it offsets the position of
		/// every dot.
		/// </summary>
		public int angle;
		/// <summary>
		/// While the disk is dragged, this replaces `entityCenter` when Update places the disk. A
		/// null value means the disk sits at home.
		/// </summary>
		public Vector2? temporaryEntityCenter;

		public Circle(Entity entity, Entity highlightEntity, IEnumerable<DotColor> dots)
		{
			this.entity = entity;
			this.highlightEntity = highlightEntity;
			// Midpoint of the bounds, from min + size * (0.5, 0.5).
			entityCenter = entity.LocationAppearence.Bounds.Min + Vector2.Scale(entity.LocationAppearence.Bounds.Size, CENTER_PIVOT);
			graphicsUrl = entity.LocationAppearence.GraphicsURL;
			this.dots = new List<DotColor>(dots);
			// Dots are taken to lie at 95% of half the disk's height. CanBeExchanged also compares
			// this value to decide which disks may swap.
			radius = 0.95f * entity.LocationAppearence.Bounds.Extents.y;
		}

		/// <summary>
		/// Gives the copy its own dot list, so a later Exchange on one copy leaves the other
		/// unchanged.
		/// </summary>
		public Circle(Circle source)
		{
			entity = source.entity;
			highlightEntity = source.highlightEntity;
			entityCenter = source.entityCenter;
			graphicsUrl = source.graphicsUrl;
			dots = new List<DotColor>(source.dots);
			radius = source.radius;
			angle = source.angle;
		}

		/// <summary>
		/// Reads the keys written by SaveToJson and resolves the two entity IDs through the
		/// location's entity table. Dot colours are parsed from their enum names.
		/// </summary>
		public Circle(JsonData data, CustomCollections.IImmutableOrderedDictionary<string, Entity> Entities)
		{
			entity = Entities[data["Entity"].ToString()];
			highlightEntity = Entities[data["HighlightEntity"].ToString()];
			entityCenter = new Vector2(data["EntityCenterX"].AsSingle(), data["EntityCenterY"].AsSingle());
			graphicsUrl = data["GraphicsURL"].ToString();
			dots = new List<DotColor>();
			for(int i=0; i<data["Dots"].Count; i++) dots.Add((DotColor) Enum.Parse(typeof(DotColor), data["Dots"][i].ToString()));
			radius = data["Radius"].AsSingle();
			angle = data["Angle"].AsInt32();
		}

		public Entity Entity { get { return entity; } }
		public Vector2 EntityCenter { get { return entityCenter; } }
		public float Radius { get { return radius; } }

		/// <summary>
		/// Keeps the highlight centred on the disk's home position, not on the drag position.
		/// </summary>
		private void UpdateHighlightEntity()
		{
			FlatBounds bounds = highlightEntity.LocationAppearence.Bounds;
			bounds.Center = entityCenter;
			highlightEntity.LocationAppearence.Bounds = bounds;
		}

		/// <summary>
		/// Puts back the graphics URL, which may have come from another disk through Exchange. It
		/// then rotates the disk about its centre pivot at the current or dragged position.
		/// </summary>
		public void Update()
		{
			if(entity.LocationAppearence.GraphicsURL != graphicsUrl)
				entity.LocationAppearence.GraphicsURL = graphicsUrl;
			Vector2 position = temporaryEntityCenter ?? entityCenter;

			Vector2 newBodyC;
			Vector2 newBodyS;
			float newBodyR;

			//get new transform
			Body.TSRPToTSR(position, Vector2.one, angle, CENTER_PIVOT, entity.LocationAppearence.Bounds.Size, out newBodyC, out newBodyS, out newBodyR);

			//set animation (disk only)
			entity.LocationAppearence.Bounds = FlatBounds.OriginSize(newBodyC, entity.LocationAppearence.Bounds.Size);
			entity.LocationAppearence.Rotation = newBodyR;

			// set the highlight position
			UpdateHighlightEntity();
		}

		/// <summary>
		/// With 6 dots the step is 60 degrees, so dot i sits at angle + 60·i, found by turning (0,
		/// radius) about z. The first dot within 10 units of `position` gives its colour; if none
		/// is close enough, the result is None.
		/// </summary>
		public DotColor GetNearbyDotColor(Vector2 position)
		{
			float angle_step = 360f / dots.Count;
			for(int i=0; i<dots.Count; i++)
			{
				float angle = this.angle + i*angle_step;
				Vector2 offset = new Vector2(0,radius);
				Vector2 dot_position = entityCenter + (Vector2) (Quaternion.Euler(0,0,angle) * offset);
				float dist = (dot_position - position).magnitude;
				if(dist < 10) return dots[i];
			}

			return DotColor.None;
		}

		/// <summary>
		/// Swaps only what the disks show: dots, angle and graphics. Entities, centres and radii
		/// stay in place, so the look of a disk moves to the other slot.
		/// </summary>
		public void Exchange(Circle second)
		{
			var temp_list = second.dots;
			second.dots = this.dots;
			this.dots = temp_list;

			var temp_angle = second.angle;
			second.angle = this.angle;
			this.angle = temp_angle;

			var temp_graphics = second.graphicsUrl;
			second.graphicsUrl = this.graphicsUrl;
			this.graphicsUrl = temp_graphics;
		}

		public JsonData SaveToJson()
		{
			JsonData data = new JsonData();
			data["Entity"] = entity.ID;
			data["HighlightEntity"] = highlightEntity.ID;
			data["EntityCenterX"] = entityCenter.x;
			data["EntityCenterY"] = entityCenter.y;
			data["GraphicsURL"] = graphicsUrl;
			data["Dots"] = new JsonData(JsonType.Array);
			for(int i=0; i<dots.Count; i++) data["Dots"].Add(dots[i].ToString());
			data["Radius"] = radius;
			data["Angle"] = angle;
			return data;
		}
	}

	private enum DotColor
	{
		None,
		Red,
		Pink,
		Green,
		Aqua,
		Yellow,
		Blue
	}

	/// <summary>
	/// Entry i of `spins` holds the dot colours of disk i, listed from angle 0 by index. Disk i is
	/// found by name; for example, i = 0 gives "Disk_01" and "Disk_01Highlight".
	/// </summary>
	public ScaryForestSoundGardenGatesPuzzle(Location location) : base(location)
	{
		Dictionary<int, DotColor[]> spins = new Dictionary<int, DotColor[]>();
		spins[  0] = new DotColor[] {red, blue, yellow, aqua, green, pink};
		spins[  1] = new DotColor[] {aqua, yellow, pink, red, green, blue};
		spins[  2] = new DotColor[] {green, blue, yellow, aqua, red, pink};
		spins[  3] = new DotColor[] {blue, red, pink, aqua, yellow, green};
		spins[  4] = new DotColor[] {green, pink, red, blue, yellow, aqua};
		spins[  5] = new DotColor[] {red, blue, green, pink, yellow, aqua};
		spins[  6] = new DotColor[] {aqua, yellow, green, red, pink, blue};
		spins[  7] = new DotColor[] {yellow, green, red, pink, blue, aqua};
		spins[  8] = new DotColor[] {green, red, pink, blue, yellow, aqua};
		spins[  9] = new DotColor[] {red, pink, aqua, blue, green, yellow};
		spins[ 10] = new DotColor[] {red, blue, aqua, green, pink, yellow};
		spins[ 11] = new DotColor[] {yellow, red, green, blue, aqua, pink};
		spins[ 12] = new DotColor[] {red, aqua, pink, yellow, blue, green};
		spins[ 13] = new DotColor[] {pink, blue, aqua, green, red, yellow};
		spins[ 14] = new DotColor[] {pink, red, blue, yellow, aqua, green};
		spins[ 15] = new DotColor[] {yellow, blue, green, red, aqua, pink};

		circles = new Circle[16];
		for(int i=0; i<16; i++)
		{
			circles[i] = new Circle(
				GetEntity(String.Format("Disk_{0:00}", i+1)),
				GetEntity(String.Format("Disk_{0:00}Highlight", i+1)),
				spins[i]
			);
		}

		// Taken before any play, so Reset returns to this layout.
		startingCirclesState = CopyCircles(circles);

		UpdateGlow();
		ResetHighlights();
	}

	private Circle[] CopyCircles(Circle[] source)
	{
		Circle[] copy = new Circle[source.Length];
		for(int i=0; i<source.Length; i++) copy[i] = new Circle(source[i]);
		return copy;
	}

	/// <summary>
	/// Interaction, the hint, the puzzle UI and the solve check all wait until these three disks
	/// are enabled.
	/// </summary>
	private bool AllCirclesPresent()
	{
		return (GetEntity("Disk_01").LocationAppearence.Enabled &&
		        GetEntity("Disk_02").LocationAppearence.Enabled &&
		        GetEntity("Disk_03").LocationAppearence.Enabled);
	}

	/// <summary>
	/// Skips the lifted disk, so a drop finds the disk beneath it and not the dragged disk. The
	/// first hit in array order wins.
	/// </summary>
	private int GetMouseOverCircle()
	{
		Vector3 worldMousePosition = CameraController.WorldMousePosition;
		for(int i=0; i<circles.Length; i++)
		{
			if(i == cursorCircle) continue;

			var appearencePerformance = GetEntityComponent<EntityLocationPerformanceVC>(circles[i].Entity);

			if(appearencePerformance.HitWorld(worldMousePosition))
				return i;
		}

		return -1;
	}

	/// <summary>
	/// Turns every glow off first and turns it back on only when its pair of dots match. Glows next
	/// to the lifted disk stay off while it is dragged.
	/// </summary>
	private void UpdateGlow()
	{
		bool all_circles_are_present = AllCirclesPresent();

		for(int i=0; i<Location.Entities.Count; i++)
		{
			Entity ent = Location.Entities[i];
			if(!ent.ID.StartsWith("Glow_")) continue;
			ent.LocationAppearence.Enabled = false;
			if(!all_circles_are_present) continue;

			Vector2 center = ent.LocationAppearence.Bounds.Center;
			// Glow IDs carry two disk numbers; for example, "Glow_03_07" gives idx1 = 2 from
			// characters 5–6 and idx2 = 6 from characters 8–9.
			int idx1 = Convert.ToInt32(ent.ID.Substring(5, 2)) - 1; //cut off "Glow_"
			int idx2 = Convert.ToInt32(ent.ID.Substring(8, 2)) - 1;

			if(idx1 == cursorCircle || idx2 == cursorCircle) continue;

			DotColor col1 = circles[idx1].GetNearbyDotColor(center);
			if(col1 == DotColor.None) continue;
			DotColor col2 = circles[idx2].GetNearbyDotColor(center);
			if(col2 == DotColor.None) continue;

			if(col1 == col2)
			{
				string urel = String.Format("Game/ScaryForestSoundGardenGatesPuzzle/Glow_{0}.png", col1.ToString());
				ent.LocationAppearence.Enabled = true;
				ent.LocationAppearence.GraphicsURL = urel;
			}
		}
	}

	/// <summary>
	/// Solved means every "Glow_" entity is enabled, so this relies on UpdateGlow having run after
	/// the last change.
	/// </summary>
	private bool Check()
	{
		if(!AllCirclesPresent()) return false;

		for(int i=0; i<Location.Entities.Count; i++)
		{
			Entity ent = Location.Entities[i];
			if(!ent.ID.StartsWith("Glow_")) continue;

			if(!ent.LocationAppearence.Enabled) return false;
		}
		
      	return true;
	}

	/// <summary>
	/// Example: radii 50 and 52 give a ratio of 0.96, which is in range, so the swap is allowed;
	/// radii 50 and 60 give 0.83, which is refused.
	/// </summary>
	private bool CanBeExchanged(int idx1, int idx2)
	{
		if(idx1 == -1 || idx2 == -1) return false;

		float ratio = circles[idx1].Radius / circles[idx2].Radius;
		return (ratio > 0.95 && ratio < 1.05);
	}

	private void ResetHighlights()
	{
		for(int i=0; i<circles.Length; i++)
		{
			Entity ent = GetEntity(String.Format("Disk_{0:00}Highlight", i+1));
			ent.LocationAppearence.Enabled = false;
		}
	}

	/// <summary>
	/// Lights a highlight only on the hovered disk, only during a drag, and only when the lifted
	/// disk may swap with it.
	/// </summary>
	private void UpdateHighlights()
	{
		int circle_idx = GetMouseOverCircle();

		for(int i=0; i<circles.Length; i++)
		{
			Entity ent = GetEntity(String.Format("Disk_{0:00}Highlight", i+1));

			bool state = (cursorCircle > -1 && i == circle_idx && CanBeExchanged(i, cursorCircle));
			ent.LocationAppearence.Enabled = state;
		}
	}

	/// <summary>
	/// Returns the pressed disk to its home position and full colour and ends the lifted draw
	/// depth. The drag index is cleared only when a press was active.
	/// </summary>
	private void ResetMouseDownCircle()
	{
		if(mouseDownCircle > -1)
		{
			circles[mouseDownCircle].Entity.LocationAppearence.Color = Color.white;
			circles[mouseDownCircle].temporaryEntityCenter = null;

			if(cursorCircle > -1)
			{
				Entity circleToReset = circles[cursorCircle].Entity;
				var graphics = GetEntityComponent<EntityLocationAppearenceVC>(circleToReset).Graphics;
				graphics.forcedZ = null;
			}

			cursorCircle = -1;
		}

		mouseDownCircle = -1;
	}

	/// <summary>
	/// Once the "PuzzleFinished" meta property is "1", exit is allowed whatever the base rule says.
	/// </summary>
	public override bool ExitAllowed()
	{
		if(Location.MetaProperties.ContainsKey("PuzzleFinished") && Location.MetaProperties["PuzzleFinished"] == "1")
			return true;
		return base.ExitAllowed();
	}

	public void InternalSkip()
	{
		Location.MetaProperties["PuzzleFinished"] = "1";
		Close();
	}

	/// <summary>
	/// Queues the "Solved" animation and then InternalSkip, which marks the puzzle finished and
	/// closes it.
	/// </summary>
	public override void Skip()
	{
		base.Skip();
		solved = true;

		MainChannel.AddLocAnimation("Solved");
		MainChannel.AddMethodCall("InternalSkip");
	}

	/// <summary>
	/// Copies again from the snapshot, so the snapshot stays intact for further resets.
	/// </summary>
	public override void Reset()
	{
		base.Reset();

		circles = CopyCircles(startingCirclesState);
		UpdateGlow();
	}

	public override HOGFramework.model.Hint Hint()
	{
		if(!AllCirclesPresent() || solved)
			return base.Hint();

		return new Hint("$I need to align the disks so they light up to adjacent disks. When all the disks are connected, the puzzle will be solved.$");
	}

	/// <summary>
	/// Any earlier press is cleared first. The disk index comes from the ID: "Disk_07" gives 6, and
	/// so does "Disk_07Highlight".
	/// </summary>
	public override bool EntityMouseDown(Entity entity)
	{
		ResetMouseDownCircle();

		if(AllCirclesPresent() && !solved && entity.ID.StartsWith("Disk_"))
		{
			mouseDownCircle = Convert.ToInt32(entity.ID.Substring(5, 2)) - 1;
			mouseDownPosition = CameraController.WorldMousePosition;
		}

		return base.EntityMouseDown(entity);
	}

	/// <summary>
	/// A release after a drag tries a swap with the disk under the mouse. A release without a drag
	/// turns the pressed disk.
	/// </summary>
	public override bool EntityMouseUp(Entity entity)
	{
		if(!AllCirclesPresent() || solved)
			return base.EntityMouseUp(entity);

		if(mouseDownCircle > -1)
		{
			if(cursorCircle > -1)
			{
				int idx = GetMouseOverCircle();
				if(CanBeExchanged(idx, cursorCircle))
				{
					circles[idx].Exchange(circles[cursorCircle]);
				}
			}
			else
			{
				// Adding 360 keeps the result positive; for example, an angle of 0 becomes (360 +
				// 0 − 30) % 360 = 330.
				circles[mouseDownCircle].angle = (360 + circles[mouseDownCircle].angle - 30) % 360;
				UpdateGlow();
			}
		}

		ResetMouseDownCircle();
		UpdateGlow();

		return base.EntityMouseUp(entity);
	}

	public override void Activate()
	{
		base.Activate();
	}

	/// <summary>
	/// Order matters here. The puzzle UI is synced, a finished puzzle is checked before any input
	/// is read, and the press is dropped when the button is up. Only after that does the drag start
	/// or follow the mouse, each disk get positioned, and the highlights refresh.
	/// </summary>
	public override void Update()
	{
		base.Update();

		PuzzleVC puzzleVC = this.LocationVC as PuzzleVC;

		bool hasUI = AllCirclesPresent() && !solved;
		if(hasUI && !puzzleVC.PuzzleUIEnabled)
		{
			puzzleVC.EnablePuzzleUI();
		}
		if(!hasUI && puzzleVC.PuzzleUIEnabled)
		{
			puzzleVC.DisablePuzzleUI();
		}

		if(!AllCirclesPresent())
		{
			return;
		}

		if(!solved && Check())
			Skip();

		if(solved) return;
		
		if(!Input.GetMouseButton(0))
		{
			ResetMouseDownCircle();
		}

		Vector2 worldMousePosition = CameraController.WorldMousePosition;
		if(mouseDownCircle > -1 && cursorCircle == -1)
		{
			float dist = (worldMousePosition - mouseDownPosition).magnitude;
			// Movement of more than 25 world units since the press turns a click into a drag.
			if(dist > 25)
			{
				cursorCircle = mouseDownCircle;
				Entity circleToBePulledUp = circles[cursorCircle].Entity;
				var graphics = GetEntityComponent<EntityLocationAppearenceVC>(circleToBePulledUp).Graphics;
				// Stays in place until ResetMouseDownCircle sets `forcedZ` back to null.
				graphics.forcedZ = -100;
				UpdateGlow();
			}
		}

		if(cursorCircle > -1)
		{
			// Drawn at 40% opacity while dragged.
			circles[cursorCircle].Entity.LocationAppearence.Color = new Color(1,1,1,0.4f);
			// The disk follows the mouse by the distance moved since the press.
			circles[cursorCircle].temporaryEntityCenter = circles[cursorCircle].EntityCenter + worldMousePosition - mouseDownPosition;
			UpdateHighlights();
		}

		foreach(var circle in circles)
		{
			circle.Update();
		}
		UpdateHighlights();
	}

	/// <summary>
	/// The arrays are replaced only when their keys exist; otherwise the disks built by the
	/// constructor stay. Glows are then recomputed from the loaded angles.
	/// </summary>
	public override void LoadFromJson(JsonData data)
	{
		base.LoadFromJson(data);
		if(data.Exists("StartingCirclesState"))
		{
			startingCirclesState = new Circle[data["StartingCirclesState"].Count];
			for(int i=0; i<data["StartingCirclesState"].Count; i++)
				startingCirclesState[i] = new Circle(data["StartingCirclesState"][i], Location.Entities);
		}
		
		if(data.Exists("Circles"))
		{
			circles = new Circle[data["Circles"].Count];
			for(int i=0; i<data["Circles"].Count; i++)
				circles[i] = new Circle(data["Circles"][i], Location.Entities);
		}

		solved = data.AsBool("Solved", false);
		UpdateGlow();
	}

	/// <summary>
	/// Both the snapshot and the live disks are saved, so Reset still works after loading.
	/// </summary>
	public override JsonData SaveToJson()
	{
		JsonData data = base.SaveToJson();
		
		data["StartingCirclesState"] = new JsonData(JsonType.Array);
		foreach(var circle in startingCirclesState) data["StartingCirclesState"].Add(circle.SaveToJson());
			
		data["Circles"] = new JsonData(JsonType.Array);
		foreach(var circle in circles) data["Circles"].Add(circle.SaveToJson());

		data["Solved"] = solved;
		
		return data;
	}
}

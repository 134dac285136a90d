/*
 * Keeps lazily loaded cursor animations in two caches, one filled from the normal cursor folder
 * and one from the system folder, chosen by whether the controller currently shows the system
 * cursor. Each loaded cursor is parented under this object, and every frame CustomUpdate
 * deactivates all child bodies except the controller's current cursor. In system mode it also maps
 * the current cursor to a name and passes it, with a size fitted to the camera scale, to the
 * custom system cursor call. Start builds the system-mode entries that this mapping relies on.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using HOGFramework;    
using HOGFramework.model.entity.inputbehaviour;
using UnityEngine;
using FlatFramework;
using Utils = FlatFramework.Utils;

public class CursorContainer : CustomMonoBehaviour
{
    public CursorController CursorController;
    //0 - default
    //1 - system
    private Dictionary<CursorType, Body>[] simpleCursors;
    
    //0 - default
    //1 - system
    private Body[][] exit;
    /// <summary>
    /// Like the other caches, holds one entry per mode, indexed by the converted ShowSystemCursor
    /// flag.
    /// </summary>
    private FlatAnimation[] pointerWithEntity;
    
    public static void SetCustomCursor(string name, int size) { CustomSysCursors.SetCustomCursor(name, size); }
    
    /// <summary>
    /// Maps the system-mode cursor bodies built in Start to the names passed to SetCustomCursor.
    /// </summary>
    private readonly Dictionary<Body, string> customSystemCursors = new CustomCollections.Dictionary<Body, string>();
    /// <summary>
    /// Loads Move&lt;Direction&gt;.ani from the current mode's folder on first use, caching it per
    /// mode and per direction cast to int, with four slots, so the directions must cast to 0
    /// through 3. On every call it writes the caption into the animation's Caption channel if it
    /// has one, so the cached body shows the latest caption.
    /// </summary>
    public Body GetExit(ExitInputBehaviour.Direction direction, string caption)
    {
        if (exit == null)
            exit = new Body[2][];
        // Convert.ToInt32 maps false to 0 and true to 1, so this picks the normal or the system
        // cache.
        int indexCursorType = Convert.ToInt32(CursorController.ShowSystemCursor);
        if (exit[indexCursorType] == null)
            exit[indexCursorType] = new Body[4];
        int index = (int)direction;
        
        if (exit[indexCursorType][index] == null)
        {
            string dirName = direction.ToString();
            exit[indexCursorType][index] = Body.GetByUrl($"{GetCursorsFolder()}/Move{dirName}.ani")
                .GetComponent<Body>();
            exit[indexCursorType][index].ControlledSetParentTransform(this);
        }

        var animation = (FlatAnimation)exit[indexCursorType][index];
        if (animation.AnimationChannels.ContainsKey("Caption"))
        {
            var textAnim = (TextAnimationChannel)animation.AnimationChannels["Caption"];
            textAnim.SlideText.ReplaceText(0,caption);
        }

        return exit[indexCursorType][index];
    }

    public FlatAnimation PointerWithEntity
    {
        get
        {
            if (pointerWithEntity == null)
                pointerWithEntity = new FlatAnimation[2];
            int indexCursorType = Convert.ToInt32(CursorController.ShowSystemCursor);
            if (pointerWithEntity[indexCursorType] == null)
            {
                string url = $"{GetCursorsFolder()}/PointerWithEntity.ani";
                pointerWithEntity[indexCursorType] = Body.GetByUrl(url).GetComponent<FlatAnimation>();
                pointerWithEntity[indexCursorType].ControlledSetParentTransform(this);
            }
            return pointerWithEntity[indexCursorType];
        }
    }

    /// <summary>
    /// Returns the cached body for a cursor type in the current mode, loading it on first request.
    /// A type with no file in the switch caches null, so later calls return null without retrying.
    /// </summary>
    public Body this [CursorType cursorType]
    {
        get
        {
            if (simpleCursors == null)
                simpleCursors = new Dictionary<CursorType, Body>[2];
            int indexCursorType = Convert.ToInt32(CursorController.ShowSystemCursor);
            if (simpleCursors[indexCursorType] == null)
                simpleCursors[indexCursorType] = new Dictionary<CursorType, Body>();
            if (!simpleCursors[indexCursorType].ContainsKey(cursorType))
            {
                Body result = null;
                string url = null;
                switch (cursorType)
                {
                    case CursorType.Pointer:
                        url = "{0}/Pointer.ani";  
                        break;
                    case CursorType.Inspect:
                        url = "{0}/Inspect.ani";
                        break;
                    case CursorType.Take:
                        url = "{0}/Take.ani";
                        break;
                    case CursorType.Talk:
                        url = "{0}/Talk.ani";
                        break;
                    case CursorType.Frozen:
                        url = "{0}/PointerFrozen.ani";
                        break;
                    case CursorType.Solve:
                        url = "{0}/Puzzle.ani";
                        break;
                }

                if (url != null)
                {
                    url = string.Format(url, GetCursorsFolder());
                    result = Body.GetByUrl(url).GetComponent<Body>();
                }
                if (result != null)
                {
                    result.ControlledSetParentTransform(this);
                }
                simpleCursors[indexCursorType][cursorType] = result;
            }
            return simpleCursors[indexCursorType][cursorType];
        }
    }
    private string GetCursorsFolder()
    {
        if (CursorController.ShowSystemCursor)
            return "Cursors/System";
        else 
            return "Cursors/Normal";
    }
    
    /// <summary>
    /// Switches to system mode so the lookups below load into the system caches, records each
    /// resulting body's system cursor name, then restores the caller's mode.
    /// </summary>
    public void Start()
    {
        // Make system cursors
        bool oldShowValue = CursorController.ShowSystemCursor;
        CursorController.ShowSystemCursor = true;
        customSystemCursors[GetExit(ExitInputBehaviour.Direction.Up,string.Empty)] = "MOVEUP";
        customSystemCursors[GetExit(ExitInputBehaviour.Direction.Down,string.Empty)] = "MOVEDOWN";
        customSystemCursors[GetExit(ExitInputBehaviour.Direction.Left,string.Empty)] = "MOVELEFT";
        customSystemCursors[GetExit(ExitInputBehaviour.Direction.Right,string.Empty)] = "MOVERIGHT";
        customSystemCursors[PointerWithEntity] = "POINTER";
        customSystemCursors[this[CursorType.Frozen]] = "FROZEN";
        customSystemCursors[this[CursorType.Inspect]] = "INSPECT";
        customSystemCursors[this[CursorType.Solve]] = "PUZZLE";
        customSystemCursors[this[CursorType.Take]] = "TAKE";
        customSystemCursors[this[CursorType.Talk]] = "TALK";
        CursorController.ShowSystemCursor = oldShowValue;
    }

    /// <summary>
    /// Sizes available for the system cursor; CustomUpdate picks the one nearest to 48 times the
    /// camera scale.
    /// </summary>
    static int[] cursorSizes = { 16, 32, 48 };
    public override void CustomUpdate()
    {
        base.CustomUpdate();
        // Cursor bodies are children of this object, so hiding every child but the current cursor
        // leaves only that one visible.
        for (int i = 0; i < transform.childCount; i++)
        {
            var animation = transform.GetChild(i).GetComponent<Body>();
            if (animation == null || animation == CursorController.Cursor)
                continue;
            animation.Active = false;
        }
        if (CursorController.ShowSystemCursor)
        {
            // Falls back to POINTER when there is no cursor or the current one was not registered
            // in Start.
            string name = "POINTER";
            if (CursorController.Cursor != null && customSystemCursors.ContainsKey(CursorController.Cursor))
                name = customSystemCursors[CursorController.Cursor];
           
            float systemCurSize = 48.0f * CameraController.Instance.GetScale();
            int currentCurSize = 0;
            float sizeDifferece = float.PositiveInfinity;
            // Strict less-than keeps the first size on ties: scale 0.5 gives 24, equally far from
            // 16 and 32, so 16 is chosen; scale 0.8 gives 38.4, which is nearest to 32.
            foreach(var size in cursorSizes)
            {
                var diff = Mathf.Abs(size - systemCurSize);
                if (diff < sizeDifferece)
                {
                    currentCurSize = size;
                    sizeDifferece = diff;
                }
            }
            SetCustomCursor(name, currentCurSize);
        }
    }
}

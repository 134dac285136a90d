using System.Collections.Generic;
using System.Runtime.InteropServices;
using HOGFramework.model;
using UnityEngine;

public class ScreenController : CustomMonoBehaviour
{
	public enum ScreenState
	{
		Uninitialized,
		Started,
		FullScreen,
		Windowed,
	}

	[DllImport("User32.dll")]
	private static extern uint GetDesktopWindow();

	[DllImport("User32.dll")]
	private static extern uint GetDC(uint hwnd);

	[DllImport("User32.dll")]
	private static extern int ReleaseDC(uint hwnd, uint hdc);

	[DllImport("Gdi32.dll")]
	private static extern int GetDeviceCaps(uint hdc, int index);

	private const int LOGPIXELSX = 88;
	private const int LOGPIXELSY = 90;

	// Screen width and height in pixels:
	private const int HORZRES = 8;
	private const int VERTRES = 10;

	private static int nativeScreenWidth;
	private static int nativeScreenHeight;
	private static ScreenState state = ScreenState.Uninitialized;

	public static bool SystemRequirementsFailed;
	private struct Size
	{
		public int X;
		public int Y;
		public Size(int x, int y)
		{
			X = x;
			Y = y;
		}

		public static Size ByFloor(float x, float y)
		{
			return new Size(Mathf.FloorToInt(x), Mathf.FloorToInt(y));
		}
		
		public static Size ByRound(float x, float y)
		{
			return new Size(Mathf.RoundToInt(x), Mathf.RoundToInt(y));
		}
	}

	private bool dbg = false;

	/// <summary>
	/// Caps the window at 67% of the desktop size, floored. 1920x1080 gives 1286x723. If no desktop
	/// DC is available, it falls back to the native size captured in Start.
	/// </summary>
	private Size GetMaxAllowedWindowSize()
	{
		Size result;
		var hWnd = GetDesktopWindow();
		if (hWnd != 0 && GetDC(hWnd) is var dc && dc != 0)
		{
			result = ScreenController.Size.ByFloor(
				0.67f * GetDeviceCaps(dc, HORZRES),
				0.67f * GetDeviceCaps(dc, VERTRES)
			);
			// Only reached when GetDC succeeded, so the DC is always released.
			ReleaseDC(hWnd, dc);
		}
		else
		{
			result = ScreenController.Size.ByFloor(
				0.67f * ScreenController.nativeScreenWidth,
				0.67f * ScreenController.nativeScreenHeight
			);
		}
		return result;
	}

	/// <summary>
	/// Shared and cleared on every call, so variants from an earlier call never take part.
	/// </summary>
	private static readonly List<Size> GetBestWindowSize_variants = new List<Size>();
	
	/// <summary>
	/// Returns the variant nearest maxSize that does not exceed it. With max 1286x723 the variants
	/// are 1285x723, 1205x723 and 1286x772. The last is too tall, so 1285x723 wins.
	/// </summary>
	private Size GetBestWindowSize()
	{
		var variants = GetBestWindowSize_variants;
		variants.Clear();

		var maxSize = GetMaxAllowedWindowSize();


		var aspectRatioL = new Vector2(1280, 768);
		var aspectRatioH = new Vector2(1024, 720);

		// set of aspect ratio + width for one of sizes lower than maximum available

		// full height, lower, width of L over height of H
		variants.Add(ScreenController.Size.ByRound(
			aspectRatioL.x * maxSize.Y / aspectRatioH.y,
			maxSize.Y
		));

		// full height, lower, variant L
		variants.Add(ScreenController.Size.ByRound(
			aspectRatioL.x * maxSize.Y / aspectRatioL.y,
			maxSize.Y
		));

		// full width, lower, variant L
		variants.Add(ScreenController.Size.ByRound(
			maxSize.X,
			maxSize.X * aspectRatioL.y / aspectRatioL.x
		));

		// Now that we have maxSize and all variants to "best" screen size, we can select a better one: as close to maxSize as possible without exceeding it

		// set best as max size as default
		var best = maxSize;
		var minDiff = float.PositiveInfinity; // select best between all variants on similarity
		// If every variant exceeds maxSize, best stays maxSize.
		foreach (var variant in variants)
		{
			if (variant.X > maxSize.X || variant.Y > maxSize.Y)
			{
				continue; // do not allow to exceed max size
			}

			// Strict comparison keeps the earlier variant on a tie.
			var diff = Mathf.Abs(maxSize.X - variant.X) + Mathf.Abs(maxSize.Y - variant.Y);
			if (diff < minDiff)
			{
				// found more appropriate variant
				best = variant;
				minDiff = diff;
			}
		}

		return best;
	}
	private void SwitchToWindowedMode()
	{
		var bestSize = GetBestWindowSize();
		if (dbg)
		{
			Logger.Log(string.Format("bestSize.X: {0}", bestSize.X));
			Logger.Log(string.Format("bestSize.Y: {0}", bestSize.Y));
			Logger.Log(string.Format("nativeScreenWidth: {0}", nativeScreenWidth));
			Logger.Log(string.Format("nativeScreenHeight: {0}", nativeScreenHeight));
		}
		Screen.SetResolution(bestSize.X, bestSize.Y, false);
		// Recording the mode here keeps CustomUpdate from switching again while Screen.fullScreen
		// agrees with it.
		state = ScreenState.Windowed;
		if (Player.currentPlayer != null)
		{
			Player.currentPlayer.FullScreen = false;
		}
	}

	private void SwitchToFullScreenMode()
	{
		Screen.SetResolution(ScreenController.nativeScreenWidth, ScreenController.nativeScreenHeight,
			true);
		state = ScreenState.FullScreen;
		if (Player.currentPlayer != null)
		{
			Player.currentPlayer.FullScreen = true;
		}
	}

	/// <summary>
	/// The state is static, so native resolution is captured only by the first Start.
	/// </summary>
	public void Start()
	{
		SystemRequirementsFailed = false;
		if (ScreenController.state == ScreenState.Uninitialized)
		{
			ScreenController.state = ScreenState.Started;
			ScreenController.nativeScreenWidth = Screen.currentResolution.width;
			ScreenController.nativeScreenHeight = Screen.currentResolution.height;
		}
	}

	/// <summary>
	/// The player's saved preference is applied once, from Started. After that the window only
	/// follows changes to Screen.fullScreen.
	/// </summary>
	public override void CustomUpdate()
	{
		base.CustomUpdate();
		if (ScreenController.state == ScreenState.Started)
		{
			if (Player.currentPlayer != null && Player.currentPlayer.FullScreen)
			{
				SwitchToFullScreenMode();
			}
			else
			{
				SwitchToWindowedMode();
			}
		}
		else if (Screen.fullScreen && state == ScreenState.Windowed)
		{
			SwitchToFullScreenMode();
		}
		else if (!Screen.fullScreen && ScreenController.state == ScreenState.FullScreen)
		{
			SwitchToWindowedMode();
		}
	}
}

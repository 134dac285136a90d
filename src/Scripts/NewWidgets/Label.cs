using UnityEngine;

/// <summary>
/// Widget writing a text inside its Size, through a TextOut on the same object.
/// </summary>
public class Label : Widget {
	private TextOut TextRenderer {
		get {
			TextOut textOut = GetComponent<TextOut>();
			if (textOut == null) {
				textOut = gameObject.AddComponent<TextOut>();
				textOut.Scale = Vector2.one;
				textOut.LineSpacing = 1f;
			}
			return textOut;
		}
	}

	public string Text {
		get {
			return TextRenderer.Text;
		}
		set {
			TextRenderer.Size = Size;
			TextRenderer.Text = value;
		}
	}

	public FlatFont Font {
		get { return TextRenderer.Font; }
		set { TextRenderer.Font = value; }
	}

	public TextOut.Alignment Align {
		get { return TextRenderer.Align; }
		set { TextRenderer.Align = value; }
	}

	public TextOut.VerticalAlignment VerticalAlign {
		get { return TextRenderer.VerticalAlign; }
		set { TextRenderer.VerticalAlign = value; }
	}

	public float LineSpacing {
		get { return TextRenderer.LineSpacing; }
		set { TextRenderer.LineSpacing = value; }
	}

	public Vector2 TextScale {
		get { return TextRenderer.Scale; }
		set { TextRenderer.Scale = value; }
	}

	/// <summary>
	/// The number of lines the text takes when wrapped in Size (0 without a font).
	/// </summary>
	public int LinesCount {
		get {
			TextRenderer.Size = Size;
			return TextRenderer.LinesCount;
		}
	}

	public override void CustomUpdate() {
		base.CustomUpdate();
		TextRenderer.Size = Size;
		TextRenderer.Color = calculatedColor;
	}
}

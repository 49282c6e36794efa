using UnityEngine;

// Lit, darkened and greyed sprites (the stand-in shows them through the colour).
public static class UISpriteExtension
{
	public static void Bright(this UISprite sprite)
	{
		sprite.color = new Color(1f, 1f, 1f, sprite.color.a);
	}

	public static void Dark(this UISprite sprite)
	{
		sprite.color = new Color(0.4f, 0.4f, 0.4f, sprite.color.a);
	}

	public static void GrayScale(this UISprite sprite, bool gray = true)
	{
		if (gray == false)
			return;
		Color c = sprite.color;
		float l = c.r * 0.3f + c.g * 0.59f + c.b * 0.11f;
		sprite.color = new Color(l, l, l, c.a);
	}
}

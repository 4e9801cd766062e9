/*
 * Fills one achievement list row from a record. It looks up the spec by id and sets the name,
 * description and completion text, and it shows the checkbox when the achievement is unlocked. A
 * progress bar is scaled for unfinished incremental goals, and an icon texture is loaded from
 * Resources using the spec's file name.
 */
using UnityEngine;

public class AchievementRow : UIListItemContainer {
	
	public SpriteText Name;
	public SpriteText Description;
	public SpriteText Completion;
	public SimpleSprite Icon;
	public GameObject Checkbox;
	public GameObject Progress;
	public GameObject ProgressBackground;
	public GameObject Background;

	private bool _textureSet = false;

	public void Load(AchievementRecord record) {
		var spec = AchievementSpec.GetSpec(record.Id);

		if (record.Id == Account.Instance.Id) {
			Name.Color = Color.green;
		}
		
		Name.Text = spec.Name;
		Description.Text = spec.Description;

		if (spec.Incremental) {
			if (!record.Unlocked) {
				Completion.SetColor(Color.white);
			}
			Completion.Text = record.Progress + "/" + spec.Goal;
		} else {
			Completion.gameObject.SetActive(false);
		}

		Checkbox.SetActive(record.Unlocked);

		if (!record.Unlocked && spec.Incremental) {
			// Bar width is progress over goal, so 3 of 10 gives an x scale of 0.3. The float cast
			// avoids integer division, which would give 0.
			Progress.transform.localScale = new Vector3((float)(record.Progress) / spec.Goal, 1f, 1f);
		} else {
			Progress.SetActive(false);
			ProgressBackground.SetActive(false);
		}

		// Load icon
		var iconName = spec.Icon;
		// Strips the folder and extension, so "ui/star.png" loads Textures/Achievements/star. A
		// name starting with a dot (lastDot 0) keeps that dot.
		var lastSlash = iconName.LastIndexOf("/");
		iconName = iconName.Substring(lastSlash + 1);
		var lastDot = iconName.LastIndexOf(".");
		if (lastDot > 0) {
			iconName = iconName.Substring(0, lastDot);
		}
        var icon = Resources.Load<Texture2D>("Textures/Achievements/" + iconName);
	    // If no texture is found, the icon keeps whatever sprite it already had.
	    if (icon) {
	        Icon.SetTexture(icon);
	        Icon.SetPixelDimensions(icon.width, icon.height);
	        Icon.SetLowerLeftPixel(0, icon.height - 1);
	    }
	}
}

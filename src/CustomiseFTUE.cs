using Core.Utils;
using UnityEngine;

/// <summary>
/// The first-time hint over the customise button. It lies on the screen manager's canvas and is
/// placed where the button is.
/// </summary>
public class CustomiseFTUE : BaseBehaviour
{
	public void Init(GameObject customiseButton, GameObject ftueObject)
	{
		ftueObject.transform.position = customiseButton.transform.position;
	}
}

/*
 * Renders a prefab, placed in front of the rig's own camera, into an offscreen render texture and
 * copies the result into a new readable texture. Init must run before Render, and each Render call
 * returns a fresh Texture2D that the caller owns.
 */
using UnityEngine;
using Core.Utils;

public class RenderTextureRig : BaseBehaviour
{
	[SerializeField]
	private Camera m_camera;

	private int m_resWidth; 
	private int m_resHeight;

	private RenderTexture m_currentRT;
	private RenderTexture m_renderTexture;

	public void Init(GameObject gOb, int resWidth, int resHeight)
	{
		m_resWidth = resWidth;
		m_resHeight = resHeight;

		GameObject go = Instantiate(gOb, m_camera.transform);
		go.transform.localPosition = new Vector3(0.0f, 0.0f, 1000.0f);

		m_renderTexture = new RenderTexture(m_resWidth, m_resHeight, 24);
		m_camera.targetTexture = m_renderTexture;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The render texture is the rig's own, so it goes with the rig.
		Destroy(m_renderTexture);
	}

	public Texture2D Render()
	{
		m_currentRT = RenderTexture.active;
		// ReadPixels reads from the active render texture, so the rig's texture is made active for
		// the copy and the previous one is restored afterwards.
		RenderTexture.active = m_renderTexture;

		Texture2D imageOverview = new Texture2D(m_resWidth, m_resHeight, TextureFormat.RGB24, false);

		m_camera.Render();

		imageOverview.ReadPixels(new Rect(0, 0, m_resWidth, m_resHeight), 0, 0);
		imageOverview.Apply();

		RenderTexture.active = m_currentRT;

		return imageOverview;
	}
}

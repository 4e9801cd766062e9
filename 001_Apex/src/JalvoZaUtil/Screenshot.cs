/*
 * Captures the main camera's screen area into a texture and uploads it as a PNG to the logged-in
 * user's Facebook photos through FB.API. Snap must finish before PostPhoto, because PostPhoto
 * encodes the texture that Snap fills, and the caption Snap stores is sent as the photo message.
 */
using System;
using UnityEngine;
using System.Collections;

namespace JalvoZaUtil
{
	public class Screenshot
	{
		public Texture2D screenshotTexture;
		public string message;
		
		public Screenshot()
		{
			// Defaults to the full pixel size of the main camera, so Camera.main must exist at
			// construction.
			SourceRect = new Rect( 0, 0, Camera.main.pixelWidth, Camera.main.pixelHeight );
		}
		
		
	    public Rect SourceRect { get; set; }
	
		
	    public IEnumerator Snap( string _message = "" )
		{
			message = _message;
			// ReadPixels needs the frame to be fully rendered, so the capture waits for the end of
			// the frame.
			yield return new WaitForEndOfFrame();
			screenshotTexture = new Texture2D( ( int )SourceRect.width, ( int )SourceRect.height, TextureFormat.RGB24, false );
			screenshotTexture.ReadPixels( SourceRect, 0, 0 );
			screenshotTexture.Apply();
			var bytes = screenshotTexture.EncodeToPNG();		
		}
		
		public void PostPhoto(
			Facebook.FacebookDelegate callback = null
			)
		{
			// convert to a png for upload
			WWWForm wwwForm = new WWWForm();
			byte[] bytes = screenshotTexture.EncodeToPNG();
			// Time.time makes names from separate posts differ.
			string filename = "Selfie_"+Time.time+".png";
			wwwForm.AddBinaryData( "image", bytes, filename );
			wwwForm.AddField("message",message);
			
			Debug.Log("trying to post screenshot");
			// Without a callback, the result is only logged by OnPhotoPosted.
			if(callback != null)
				FB.API("me/photos",Facebook.HttpMethod.POST,callback,wwwForm);
			else
				FB.API("me/photos",Facebook.HttpMethod.POST,OnPhotoPosted,wwwForm);
		}
		
		private void OnPhotoPosted(FBResult response){
            if (!String.IsNullOrEmpty(response.Error))
            {
                ClientSDK.Utils.Logger.LogError("Screenshot.OnPhotoPosted Error: " + response.Error);
            } else {
                ClientSDK.Utils.Logger.Log("Screenshot.OnPhotoPosted Text: " + response.Text);
}
		}
	}
			
}

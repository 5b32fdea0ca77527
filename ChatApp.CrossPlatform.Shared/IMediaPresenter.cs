/*
 * Contract for showing the media file at a Uri from a given presenting page.
 */
using System;

namespace ChatApp.CrossPlatform.Shared
{
	public interface IMediaPresenter
	{
		void PresentMedia(Uri pFileUri, object pPresentingPage);
	}
}

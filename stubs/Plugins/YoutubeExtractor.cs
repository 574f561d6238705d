// Stands in for YoutubeExtractor, the library that reads a YouTube page for the addresses of its
// video files. Nothing is fetched: a video is listed as MP4 at 360 and 720 lines (the qualities
// the game offers), each with the address it was asked about as its download address.
using System.Collections.Generic;

namespace YoutubeExtractor
{
	public enum VideoType
	{
		Mp4
	}

	public class VideoInfo
	{
		public VideoType VideoType { get; private set; }
		public int Resolution { get; private set; }
		public bool RequiresDecryption { get; private set; }
		public string DownloadUrl { get; internal set; }

		internal VideoInfo(VideoType videoType, int resolution, string downloadUrl)
		{
			VideoType = videoType;
			Resolution = resolution;
			DownloadUrl = downloadUrl;
			RequiresDecryption = false;
		}
	}

	public static class DownloadUrlResolver
	{
		public static IEnumerable<VideoInfo> GetDownloadUrls(string videoUrl, bool decryptSignature = true)
		{
			return new List<VideoInfo> {
				new VideoInfo(VideoType.Mp4, 360, videoUrl),
				new VideoInfo(VideoType.Mp4, 720, videoUrl)
			};
		}

		/// <summary>The listed addresses need no decryption, so this leaves the address as it is.</summary>
		public static void DecryptDownloadUrl(VideoInfo videoInfo)
		{
		}
	}
}

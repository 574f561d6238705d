using UnityEngine;

/// <summary>
/// Campaign stages are named "SxxEyy" (season, episode), e.g. "S03E05". The stars won on a stage
/// are kept in PlayerPrefs under the stage name, where StateListLevelsCampaign reads them.
/// </summary>
public class Campaign {

	/// <summary>
	/// False, with 0 for both, when the stage is null or not in the "SxxEyy" form.
	/// </summary>
	public static bool GetSeasonEpisode (string stage, out int season, out int episode)
	{
		season = 0;
		episode = 0;
		if (string.IsNullOrEmpty (stage))
			return false;

		int s = stage.IndexOf ('S');
		int e = stage.IndexOf ('E', s + 1);
		if (s < 0 || e < 0)
			return false;

		if (!int.TryParse (stage.Substring (s + 1, e - s - 1), out season)
		    || !int.TryParse (stage.Substring (e + 1), out episode)) {
			season = 0;
			episode = 0;
			return false;
		}
		return true;
	}

	/// <summary>
	/// 0 when the stage has no season.
	/// </summary>
	public static int GetSeason (string stage)
	{
		int season, episode;
		GetSeasonEpisode (stage, out season, out episode);
		return season;
	}

	/// <summary>
	/// 0 when the stage has no episode.
	/// </summary>
	public static int GetEpisode (string stage)
	{
		int season, episode;
		GetSeasonEpisode (stage, out season, out episode);
		return episode;
	}

	/// <summary>
	/// Keeps the best number of stars for the stage. A score of -1 removes it, so the stage shows
	/// as not finished.
	/// </summary>
	public void SetNewScore (string stage, float score)
	{
		if (string.IsNullOrEmpty (stage))
			return;

		if (score < 0) {
			PlayerPrefs.DeleteKey (stage);
		} else if (score > PlayerPrefs.GetFloat (stage, -1.0f)) {
			PlayerPrefs.SetFloat (stage, score);
		}
	}
}

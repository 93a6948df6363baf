/*
 * At start, reads a build manifest text asset from Resources, parses it as JSON and shows the
 * target name and build number in this object's Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ManifestInfoText : MonoBehaviour
{
	/// <summary>
	/// JsonUtility fills these fields by matching their names to the JSON keys.
	/// </summary>
	[System.Serializable]
	public class UnityCloudBuildManifestData
	{
		public	string	scmCommitId;
		public	string	scmBranch;
		public	string	buildNumber;
		public	string	buildStartTime;
		public	string	projectId;
		public	string	bundleId;
		public	string	unityVersion;
		public	string	xcodeVersion;
		public	string	cloudBuildTargetName;
	}

	// Use this for initialization
	void Start() {
		TextAsset json = (TextAsset)Resources.Load(  "UnityCloudBuildManifest.json"  );

		// Without the asset the Text keeps its content.
		if(json != null)
		{
			UnityCloudBuildManifestData manifestData = JsonUtility.FromJson<UnityCloudBuildManifestData>(json.text);
			GetComponent<Text>().text = string.Format("{0} v{1}", manifestData.cloudBuildTargetName, manifestData.buildNumber);
		}
	}
}

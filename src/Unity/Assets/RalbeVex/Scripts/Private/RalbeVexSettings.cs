/*
 * Holds build details and per-store build output locations in a ScriptableObject singleton. On
 * first access, Instance loads the asset named RalbeVexSettings from Resources. If no such asset
 * exists, it makes a fresh instance, so callers never get null. Each store's location path is
 * split into a folder part and a file name part by paired properties. The static getters read the
 * build fields through Instance.
 */
using UnityEngine;

namespace RalbeVex.Private
{
    public class RalbeVexSettings : ScriptableObject
    {
        private const string RalbeVexSettingsAssetName = "RalbeVexSettings";
        private const string RalbeVexSettingsPath = "RalbeVex/Resources";
        private const string RalbeVexSettingsAssetExtension = ".asset";

        private static RalbeVexSettings instance;

        public static RalbeVexSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Resources.Load(RalbeVexSettingsAssetName) as RalbeVexSettings;

                    // CreateInstance makes an object only in memory, so its fields hold the
                    // defaults declared below.
                    if (instance == null)
                    {
                        // If not found, autocreate the asset object.
                        instance = CreateInstance<RalbeVexSettings>();
                    }
                }
                return instance;
            }
        }

        [SerializeField]
        public string buildTime;

        [SerializeField]
        public string buildCommit;

        [SerializeField]
        public int buildPlatform;

		[SerializeField]
        public string[] scenes = new string[]{};

		[SerializeField]
		public int scenesCount;

		[SerializeField]
        public string iosLocationPath = string.Empty;

		[SerializeField]
        public string googleLocationPath = string.Empty;

		[SerializeField]
        public string amazonLocationPath = string.Empty;

		[SerializeField]
        public string facebookLocationPath = string.Empty;

		[SerializeField]
        public bool openFolderAfterBuild = true;

		/// <summary>
		/// Splits on both '/' and '\\' and removes the last piece plus one separator. For example,
		/// "Builds/ios/MyApp" has length 16 and last piece "MyApp" of length 5, so Substring(0, 10)
		/// gives "Builds/ios". A path with no separator yields one piece and returns empty.
		/// </summary>
		public string iosOutputPath
		{
			get
			{
				if(!string.IsNullOrEmpty(iosLocationPath))
				{
					string[] locationPath = iosLocationPath.Split(new char[] {'/', '\\'});
					if(locationPath.Length >1)
					{
						string name = locationPath[locationPath.Length - 1];
						return iosLocationPath.Substring(0, iosLocationPath.Length - name.Length - 1);
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Split always returns at least one piece, so a non-empty path without separators returns
		/// the whole string. A trailing separator returns empty.
		/// </summary>
		public string iosOutputName
		{
			get
			{
				if(!string.IsNullOrEmpty(iosLocationPath))
				{
					string[] locationPath = iosLocationPath.Split(new char[] {'/', '\\'});
	
					if(locationPath.Length >0)
					{
						return locationPath[locationPath.Length - 1];
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Same folder split as iosOutputPath, applied to googleLocationPath.
		/// </summary>
		public string googleOutputPath
		{
			get
			{
				if(!string.IsNullOrEmpty(googleLocationPath))
				{
					string[] locationPath = googleLocationPath.Split(new char[] {'/', '\\'});
					if(locationPath.Length >1)
					{
						string name = locationPath[locationPath.Length - 1];
						return googleLocationPath.Substring(0, googleLocationPath.Length - name.Length - 1);
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Same last-piece rule as iosOutputName, applied to googleLocationPath.
		/// </summary>
		public string googleOutputName
		{
			get
			{
				if(!string.IsNullOrEmpty(googleLocationPath))
				{
					string[] locationPath = googleLocationPath.Split(new char[] {'/', '\\'});
	
					if(locationPath.Length >0)
					{
						return locationPath[locationPath.Length - 1];
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Same folder split as iosOutputPath, applied to amazonLocationPath.
		/// </summary>
		public string amazonOutputPath
		{
			get
			{
				if(!string.IsNullOrEmpty(amazonLocationPath))
				{
					string[] locationPath = amazonLocationPath.Split(new char[] {'/', '\\'});
					if(locationPath.Length >1)
					{
						string name = locationPath[locationPath.Length - 1];
						return amazonLocationPath.Substring(0, amazonLocationPath.Length - name.Length - 1);
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Same last-piece rule as iosOutputName, applied to amazonLocationPath.
		/// </summary>
		public string amazonOutputName
		{
			get
			{
				if(!string.IsNullOrEmpty(amazonLocationPath))
				{
					string[] locationPath = amazonLocationPath.Split(new char[] {'/', '\\'});
	
					if(locationPath.Length >0)
					{
						return locationPath[locationPath.Length - 1];
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Same folder split as iosOutputPath, applied to facebookLocationPath.
		/// </summary>
		public string facebookOutputPath
		{
			get
			{
				if(!string.IsNullOrEmpty(facebookLocationPath))
				{
					string[] locationPath = facebookLocationPath.Split(new char[] {'/', '\\'});
					if(locationPath.Length >1)
					{
						string name = locationPath[locationPath.Length - 1];
						return facebookLocationPath.Substring(0, facebookLocationPath.Length - name.Length - 1);
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Same last-piece rule as iosOutputName, applied to facebookLocationPath.
		/// </summary>
		public string facebookOutputName
		{
			get
			{
				if(!string.IsNullOrEmpty(facebookLocationPath))
				{
					string[] locationPath = facebookLocationPath.Split(new char[] {'/', '\\'});
	
					if(locationPath.Length >0)
					{
						return locationPath[locationPath.Length - 1];
					}
				}
				return string.Empty;
			}
		}

        /// <summary>
        /// Going through Instance means the first call loads or creates the settings object.
        /// </summary>
        public static string GetBuildTime()
        {
            return RalbeVexSettings.Instance.buildTime;
        }

        public static string GetBuildCommit()
        {
            return RalbeVexSettings.Instance.buildCommit;
        }

		public static int GetTargetType()
		{
			return RalbeVexSettings.Instance.buildPlatform;
		}

        /// <summary>
        /// The body is empty, so calling this has no effect.
        /// </summary>
        public void DirtyEditor()
        {
        }
    }
}

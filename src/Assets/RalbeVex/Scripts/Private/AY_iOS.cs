using UnityEngine;
 

#if UNITY_IOS && !UNITY_EDITOR  
namespace RalbeVex.Private {
	public class AY_iOS
	{	
	}
}
#endif

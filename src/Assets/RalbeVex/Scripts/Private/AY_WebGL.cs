/*
 * Declares an empty class with no members.
 */
using UnityEngine;

namespace RalbeVex.Private {
	public class AY_WebGL
	{
	}
}

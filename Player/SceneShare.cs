// The start's scene, share part: the landscape and portrait share dialogs.
using UnityEngine;
using Vuforia;

namespace Player
{
	public partial class Scene
	{
		void BuildShare()
		{
		}
	}
}

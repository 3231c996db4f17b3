/*
 * Adds no members of its own; all behaviour comes from WordAbstractBehaviour.
 */
using UnityEngine;

namespace Vuforia
{
	public class WordBehaviour : WordAbstractBehaviour {
	}
}

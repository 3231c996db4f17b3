/*
 * Generic class that holds one value of any type in an object.
 */
using UnityEngine;

public class Result<T>
{
	public T val;
}

using UnityEngine;

/// <summary>
/// This script allows you to use a standard UISlider with the ability for it to only be able to use
/// multiples of a certain value. If dragged be below or above its specified values it will use the minimum or max.
/// </summary>

public class SizeSlider : UISlider {
	
	public float minSize = 0;
	public float maxSize = 1;
	public float step = 1f;
    
	 /// <summary>
  /// Localized version of detent
  /// </summary>
  public  override float value{
    get
    {
      // Snaps the size to the nearest step and steps back inside the range if rounding left it;
      // e.g. min 0, max 1, step 0.3 and raw 1 gives 0.9.
      float before = Mathf.Round(Mathf.Lerp( minSize, maxSize, mValue ) / step) * step;     
      if(before < minSize){
        before += step;
      }
      if(before > maxSize){
        before -= step;
      }
      // The returned value is normalized 0 to 1 again, not the size itself.
      return Mathf.InverseLerp(minSize, maxSize, before);
    }
    set{
      base.value = value;
    }
  }
}

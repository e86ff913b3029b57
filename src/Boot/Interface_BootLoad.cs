/*
 * Shows boot loading progress as a fill bar and a whole-number percentage label.
 */
using General.Interface;
using UnityEngine;
using UnityEngine.UI;
namespace Boot
{
	public class Interface_BootLoad : Interface_Base
	{
		public void SetProgress(float progress)
		{
			// Truncates rather than rounds, so 0.456 gives 45, a fill of 0.45 and "45%".
			int prog = (int)(progress * 100f);
			_imageFillAmount.fillAmount = prog / 100f;
			_textProgress.text = $"{prog}%";
		}


        #region [ARGUMENTS]

        [SerializeField] private Image _imageFillAmount; 
		[SerializeField] private Text _textProgress; 

        //---------------------------
        #endregion
    }
}

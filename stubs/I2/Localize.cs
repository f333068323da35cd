// Stand-in for I2 Localization's Localize component: it writes the translation of its term into the
// UILabel (NGUI) of its GameObject, or the hint of its UIInput, when enabled and whenever the language
// changes, then raises LocalizeEvent. With no term set, the label's own text is taken as the term.
using System;
using UnityEngine;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		/// <summary>The term (serialised, so a copy keeps it).</summary>
		public string mTerm = string.Empty;
		/// <summary>What is written to: the GameObject's UILabel (else its UIInput) unless set.</summary>
		public UnityEngine.Object mTarget;

		/// <summary>Raised after each localisation, once the target has its new text.</summary>
		public event Action LocalizeEvent;

		public string Term
		{
			get { return mTerm; }
			set { SetTerm(value); }
		}

		/// <summary>The term last applied, with the label text standing in for an empty term.</summary>
		private string FinalTerm;

		public void SetTerm(string primary)
		{
			mTerm = primary ?? string.Empty;
			OnLocalize();
		}

		protected void OnEnable()
		{
			OnLocalize();
		}

		protected void Start()
		{
			OnLocalize();
		}

		private bool FindTarget()
		{
			if (mTarget == null)
			{
				mTarget = (UnityEngine.Object)GetComponent<UILabel>() ?? GetComponent<UIInput>();
			}
			return mTarget != null;
		}

		public void OnLocalize()
		{
			FindTarget();
			var label = mTarget as UILabel;
			string term = mTerm;
			if (string.IsNullOrEmpty(term))
			{
				if (string.IsNullOrEmpty(FinalTerm) && label != null)
				{
					FinalTerm = label.text;
				}
				term = FinalTerm;
			}
			else
			{
				FinalTerm = term;
			}
			if (string.IsNullOrEmpty(term))
			{
				return;
			}
			if (label != null)
			{
				label.text = LocalizationManager.GetTermTranslation(term);
			}
			else if (mTarget is UIInput input)
			{
				input.defaultText = LocalizationManager.GetTermTranslation(term);
			}
			if (LocalizeEvent != null)
			{
				LocalizeEvent();
			}
		}
	}
}

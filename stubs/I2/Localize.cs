// Stand-in for I2 Localization (namespace I2.Loc): the Localize component that puts a term's translation into its object's TextMesh or UI Text.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        /// <summary>
        /// Live components (from Awake to OnDestroy), re-localized when the language changes.
        /// </summary>
        static readonly List<Localize> live = new List<Localize>();

        [SerializeField]
        string mTerm;

        public string Term
        {
            get { return mTerm; }
            set
            {
                mTerm = value;
                LocalizeText();
            }
        }

        void Awake()
        {
            live.Add(this);
        }

        void Start()
        {
            if (!string.IsNullOrEmpty(mTerm))
            {
                LocalizeText();
            }
        }

        void OnDestroy()
        {
            live.Remove(this);
        }

        /// <summary>
        /// Puts the translation into the TextMesh, or else the UI Text, on this object; a term
        /// without translation leaves the text as it is.
        /// </summary>
        void LocalizeText()
        {
            string translation = LocalizationManager.GetTermTranslation(mTerm);
            if (string.IsNullOrEmpty(translation))
            {
                return;
            }
            TextMesh textMesh = GetComponent<TextMesh>();
            if (textMesh != null)
            {
                textMesh.text = translation;
                return;
            }
            Text text = GetComponent<Text>();
            if (text != null)
            {
                text.text = translation;
            }
        }

        internal static void LocalizeAll()
        {
            live.RemoveAll(l => l == null);
            foreach (Localize localize in live.ToArray())
            {
                localize.LocalizeText();
            }
        }
    }
}

// Stand-in for RedBlueGames' TextTyper (typewriter effect on a TextMesh Pro text; the real package can't be had here).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace RedBlueGames.Tools.TextTyper
{
    /// <summary>
    /// Types a text into the TMP_Text of its object: the whole text is set and maxVisibleCharacters grows
    /// by CharacterDisplayEachTime characters every printDelay seconds (each frame when the delay is 0),
    /// raising CharacterPrinted for each character and PrintCompleted at the end. Rich-text tags are not
    /// counted. Pause() holds the typing, UnPause() resumes it, Skip() shows everything at once.
    /// </summary>
    public partial class TextTyper : MonoBehaviour
    {
        [Serializable]
        public class CharacterPrintedEvent : UnityEvent<char>
        {
        }

        [SerializeField]
        private UnityEvent printCompleted = new UnityEvent();
        [SerializeField]
        private CharacterPrintedEvent characterPrinted = new CharacterPrintedEvent();

        private int characterDisplayEachTime = 1;
        private string printedText = string.Empty;
        private int visibleCount;
        private int totalCount;
        private float printDelay;
        private float timer;
        private bool typing;
        private bool paused;
        [NonSerialized]
        private TMP_Text textComponent;

        public UnityEvent PrintCompleted
        {
            get { return printCompleted; }
        }

        public CharacterPrintedEvent CharacterPrinted
        {
            get { return characterPrinted; }
        }

        /// <summary>How many characters appear at each step (at least 1).</summary>
        public int CharacterDisplayEachTime
        {
            get { return characterDisplayEachTime; }
            set { characterDisplayEachTime = Math.Max(1, value); }
        }

        private TMP_Text TextComponent
        {
            get
            {
                if (textComponent == null)
                {
                    textComponent = GetComponent<TMP_Text>();
                }
                return textComponent;
            }
        }

        public void TypeText(string text, float printDelay = -1f)
        {
            CleanupCoroutine();
            this.printDelay = printDelay > 0f ? printDelay : 0.02f;
            printedText = text ?? string.Empty;
            TMP_Text target = TextComponent;
            if (target != null)
            {
                target.text = printedText;
                totalCount = target.GetParsedText().Length;
                target.maxVisibleCharacters = 0;
            }
            else
            {
                totalCount = printedText.Length;
            }
            visibleCount = 0;
            timer = 0f;
            typing = true;
            paused = false;
        }

        public void Pause()
        {
            paused = true;
        }

        public void UnPause()
        {
            paused = false;
        }

        private void CleanupCoroutine()
        {
            typing = false;
        }

        private void Update()
        {
            if (!typing || paused)
            {
                return;
            }
            timer += Time.deltaTime;
            if (timer < printDelay)
            {
                return;
            }
            int steps = printDelay > 0f ? (int)(timer / printDelay) : 1;
            timer -= steps * printDelay;
            PrintCharacters(steps * characterDisplayEachTime);
        }

        private void PrintCharacters(int count)
        {
            TMP_Text target = TextComponent;
            string parsed = target != null ? target.GetParsedText() : printedText;
            for (int i = 0; i < count && visibleCount < totalCount && typing; i++)
            {
                char printed = parsed[visibleCount];
                visibleCount++;
                if (target != null)
                {
                    target.maxVisibleCharacters = visibleCount;
                }
                characterPrinted.Invoke(printed);
            }
            if (typing && visibleCount >= totalCount)
            {
                typing = false;
                printCompleted.Invoke();
            }
        }
    }
}

/*
 * ExecuteChain runs a list of scripted steps in order, awaiting each ExecuteAct before starting
 * the next. ExecuteAct matches the lower-cased Action against aliases to drive music, sounds, the
 * fader, timed waits, Data.Keys and the textbox. A step with Stop set pauses the world while it
 * runs. The chain ends early when the actor node is freed or when a choice hands control to
 * another script.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;

namespace PelroVex
{
    public class Act
    {
        public bool Stop { get; set; }
        public string Key { get; set; }
        public string Action { get; set; }
        public string String { get; set; }
        public string[] Strings { get; set; }
        public float Number { get; set; }
        public float[] Numbers { get; set; }
        public Act[] Options { get; set; }

        /// <summary>
        /// The first value of the number(s) given (if applicable), else the Number property.
        /// </summary>
        public int IntValue => Mathf.FloorToInt(Numbers != null && Numbers.Length > 0 ? Numbers[0] : Number);

        /// <summary>
        /// The first value of the number(s) given (if applicable), else the Number property.
        /// </summary>
        public float FloatValue => Numbers != null && Numbers.Length > 0 ? Numbers[0] : Number;

        /// <summary>
        /// The first value of the string(s) given (if applicable), else the String property.
        /// </summary>
        public string StringValue
        {
            get
            {
                // Strings[0] wins whenever Strings has an entry, otherwise String is used, and a
                // null or empty result becomes an empty string, so this never returns null.
                string value = Strings != null && Strings.Length > 0 ? Strings[0] : String;
                return string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        /// <summary>
        /// The Key or StringValue if no key exists.
        /// </summary>
        public string KeyValue => string.IsNullOrEmpty(Key) ? StringValue : Key;

        /// <summary>
        /// Array of valid Strings.
        /// </summary>
        public string[] StringValues
        {
            get
            {
                if (Strings == null)
                {
                    // This writes the property, so after the first read Strings is no longer null;
                    // if String was null, the array holds one null element.
                    Strings = new[] { String };
                }

                return Strings;
            }
        }

        /// <summary>
        /// Being async void, the chain cannot be awaited by its caller; only the actor learns of
        /// completion, through ActionCompleted after every act has run.
        /// </summary>
        public static async void ExecuteChain(List<Act> actions, Entity actor = null)
        {
            foreach (var action in actions)
            {
                // Rechecked before each act because earlier acts may await across frames while the
                // actor node is freed; a freed actor ends the chain without ActionCompleted.
                if (actor != null && !GodotObject.IsInstanceValid(actor)) { return; }
                if (!await ExecuteAct(action, actor)) { return; }
            }

            if (GodotObject.IsInstanceValid(actor))
            {
                actor?.ActionCompleted();
            }
        }

        /// <summary>
        /// Sets the value for this action's key, if any.
        /// </summary>
        public void SetKey()
        {
            if (string.IsNullOrEmpty(KeyValue)) { return; }
            // Stores the floored first number under KeyValue, overwriting any earlier value; e.g.
            // Key "gate" with Numbers [2.7] stores 2.
            Data.Keys[KeyValue] = IntValue;
            Debug.Log($"Set Key: {KeyValue} = {IntValue}");
        }

        /// <summary>
        /// An act may return false to break the chain.
        /// </summary>
        static async Task<bool> ExecuteAct(Act act, Entity actor = null)
        {
            if (string.IsNullOrEmpty(act.Action)) { return true; }

            if (act.Stop)
            {
                // The pause covers the whole step and is lifted at the end on every path that
                // reaches it, including unknown action names.
                World.Paused = true;
            }

            var method = act.Action.ToLower();

            switch (method)
            {
                case "stopmusic":
                case "musicstop":
                    Music.StopStream();
                    break;

                case "musicresume":
                case "resumemusic":
                    Music.ResumeStream();
                    break;

                case "sfx":
                case "sound":
                    Sounds.Play(act.KeyValue);
                    break;

                case "nowfade":
                case "fadenow":
                    Fader.ShowImmediate();
                    break;

                case "fadehide":
                case "hidefade":
                    Fader.HideImmediate();
                    break;

                case "fadein":
                case "infade":
                    await Fader.FadeInAsync(2);
                    break;

                case "fadeout":
                case "outfade":
                    await Fader.FadeOutAsync(2);
                    break;

                case "wait":
                case "time":
                case "await":
                    // Uses FloatValue, so fractional delays such as 0.5 are kept instead of being
                    // floored.
                    await Utility.WaitForSeconds(act.FloatValue);
                    break;

                case "set":
                case "key":
                case "setkey":
                case "keyset":
                    act.SetKey();
                    break;

                case "text":
                    Textbox.SetSpeaker(actor);
                    Textbox.PopulateChoices();

                    // Each entry of StringValues is queued in order, then the chain waits until
                    // the textbox hides.
                    for (int i = 0; i < act.StringValues.Length; i++)
                    {
                        Textbox.QueueText(act.StringValues[i]);
                    }

                    await Textbox.WaitUntilHidden();
                    break;

                case "choice":
                    Textbox.SetSpeaker(actor);
                    // Only String is shown as the prompt, and the Options acts become the
                    // selectable choices.
                    Textbox.QueueText(act.String);
                    Textbox.PopulateChoices(act.Options);
                    await Textbox.WaitUntilHidden();

                    // A NextScript set after the box hides means the choice led to another script:
                    // the pause is lifted here because the normal end is skipped, that script runs
                    // with the same actor, and returning false ends this chain without
                    // ActionCompleted.
                    if (Textbox.NextScript != null)
                    {
                        if (act.Stop)
                        {
                            World.Paused = false;
                        }

                        Textbox.NextScript.Execute(actor);
                        return false;
                    }

                    break;
            }

            if (act.Stop)
            {
                World.Paused = false;
            }

            return true;
        }
    }
}

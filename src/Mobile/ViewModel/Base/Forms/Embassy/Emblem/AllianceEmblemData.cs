/*
 * Stores an emblem's background, logo and colour ids together with the owning alliance id. It
 * converts them to and from a text form with labelled fields. All ids start at -1 until set.
 * Reading AllianceEmblemString builds the text, and writing it parses the digit runs back in the
 * same order. A value read from one instance can therefore be written into another.
 */
using System;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem
{
    public class AllianceEmblemData
    {
        private const string AllianceEmblemStringFormat = "bg:{0},img:{1},col:{2}";

        private int _backgroundId = -1;
        private int _colorId = -1;
        private int _logoId = -1;

        public AllianceEmblemData()
        {
        }

        public AllianceEmblemData Set(int backgroundId, int colorId, int logoId)
        {
            BackgroundId = backgroundId;
            ColorId = colorId;
            LogoId = logoId;
            return this;
        }

        /// <summary>
        /// Throws ArgumentException for a null or empty string; the alliance id is only stored if
        /// parsing gets past that check.
        /// </summary>
        public AllianceEmblemData Set(string emblemString, long allianceId)
        {
            AllianceEmblemString = emblemString;
            AllianceId = allianceId;
            return this;
        }

        public int LogoId
        {
            get { return _logoId; }
            set { _logoId = value; }
        }

        public int BackgroundId
        {
            get { return _backgroundId; }
            set { _backgroundId = value; }
        }

        public int ColorId
        {
            get { return _colorId; }
            set { _colorId = value; }
        }

        public string AllianceEmblemString
        {
            get { return string.Format(AllianceEmblemStringFormat, _backgroundId, _logoId, _colorId); }
            set
            {
                if (String.IsNullOrEmpty(value))
                    throw new ArgumentException("Invalid emblem data");

                // index counts the digit runs already assigned: 0 is background, 1 is logo and 2
                // is colour. Later runs are ignored even though index keeps rising.
                int index = 0;
                int numberStart = -1;
                int length = 0;
                // Scanning starts after the first colon, or at 0 if there is none. i runs one past
                // the end so that a trailing number is still flushed. Example: "bg:3,img:7,col:2"
                // sets BackgroundId 3 at the first comma, then LogoId 7, then ColorId 2 at the
                // end. Letters and separators between the runs are skipped.
                for (int i = value.IndexOf(':') + 1; i >= 0 && i <= value.Length; i++)
                {
                    if (i < value.Length && char.IsDigit(value[i]))
                    {
                        if (numberStart == -1)
                            numberStart = i;
                        length++;
                    }
                    else if (numberStart != -1)
                    {
                        int result;
                        if (!int.TryParse(value.Substring(numberStart, length), out result))
        continue;

                        numberStart = -1;
                        length = 0;

                        switch (index)
                        {
                            case 0:
                                BackgroundId = result;
                                break;
                            case 1:
                                LogoId = result;
                                break;
                            case 2:
                                ColorId = result;
                                break;
                        }

                        index++;
                    }
                }
            }
        }

        public long AllianceId { get; set; }
    }
}

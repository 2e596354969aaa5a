/*
 * Packs a level cell's data into an int array. Its slots hold the cell id, cell effect id,
 * negative id and gem id, followed by a bit field where bit 0 marks a spawn cell and bit 1 a
 * bottom cell. The typed properties read and write these slots directly, so Raw must have at least
 * SIZE elements before any of them is used. CellConverter writes a cell as a plain JSON array of
 * the Raw ints and reads such an array back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace MiriZa.Match3.LevelConfiguration
{
    [Serializable]
    [JsonConverter(typeof(CellConverter))]
    public class CellInfo
    {
        //------- serialization
        public const int SIZE = 5;

        const int CellIdIndex = 0;
        const int EffectIdIndex = 1;
        const int NegativeIdIndex = 2;
        const int GemIdIndex = 3;
        const int BitFieldIndex = 4;

        const int IsSpawnCellBit = 0;
        const int IsBottomCellBit = 1;
        //-------

        [JsonProperty("d")] public int[] Raw;

        [JsonIgnore]
        public int CellId
        {
            get { return Raw[CellIdIndex]; }
            set { Raw[CellIdIndex] = value; }
        }

        [JsonIgnore]
        public int CellEffectId
        {
            get { return Raw[EffectIdIndex]; }
            set { Raw[EffectIdIndex] = value; }
        }

        [JsonIgnore]
        public int NegativeId
        {
            get { return Raw[NegativeIdIndex]; }
            set { Raw[NegativeIdIndex] = value; }
        }

        [JsonIgnore]
        public int GemId
        {
            get { return Raw[GemIdIndex]; }
            set { Raw[GemIdIndex] = value; }
        }

        [JsonIgnore]
        public bool IsSpawnCell
        {
            // Example: a bit field of 3 makes both flags true; setting IsSpawnCell to false stores
            // 2.
            get { return GetBit(Raw[BitFieldIndex], IsSpawnCellBit); }
            set { Raw[BitFieldIndex] = SetBit(Raw[BitFieldIndex], IsSpawnCellBit, value); }
        }

        [JsonIgnore]
        public bool IsBottomCell
        {
            get { return GetBit(Raw[BitFieldIndex], IsBottomCellBit); }
            set { Raw[BitFieldIndex] = SetBit(Raw[BitFieldIndex], IsBottomCellBit, value); }
        }

        private bool GetBit(int val, int position)
        {
            return ((val & (1 << position)) != 0);
        }

        /// <summary>
        /// Only the chosen bit changes; every other bit of val is kept.
        /// </summary>
        private int SetBit(int val, int position, bool flag)
        {
            if (flag)
                val |= (1 << position);
            else
                val &= ~(1 << position);

            return val;
        }
    }

    public class CellConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            CellInfo cellInfo = value as CellInfo;
            // Only the Raw array is written, for example [1, 0, 0, 2, 1], with no property name
            // around it.
            serializer.Serialize(writer, cellInfo.Raw);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The reader must be at the array's opening token, and the loop reads up to the
            // matching end.
            if (reader.TokenType == JsonToken.StartArray)
            {
                List<int> elements = new List<int>();
                while (reader.Read())
                {
                    switch (reader.TokenType)
                    {
                        case JsonToken.Integer:
                            // Json.NET reports integers as long, so they are converted to int
                            // here; values out of int range throw.
                            elements.Add(Convert.ToInt32(reader.Value));
                            break;
                        case JsonToken.EndArray:
                            // Raw takes exactly as many ints as the array held, and the typed
                            // properties need at least five.
                            return new CellInfo { Raw = elements.ToArray() };
                        // Comments inside the array are skipped.
                        case JsonToken.Comment:
                            break;
                        // Any other token, such as a float, string or null, rejects the whole
                        // cell.
                        default:
                            throw new Exception(String.Format("Unexpected token when reading ints: {0}", reader.TokenType));
                    }
                }

                // Reached only when the input ends before the array closes.
                throw new Exception("Unexpected end when reading ints.");
            }
            else
                throw new Exception(String.Format("Unexpected token parsing binary. Expected StartArray, got {0}.", reader.TokenType));
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(CellInfo).IsAssignableFrom(objectType);
        }
    }
}

/*
 * One system monitor code with description, type, category, time, read state and return code.
 * SystemMonitorInfo.Messages holds a list of these, and Clone gives an independent copy.
 */
using System;

namespace Entity
{
    public class SIOCodeInfo
    {
        [Flags]
        public enum SIOCodeInfoReturnCode : uint
        {
            //Sucesso
            SUCCESS = 0,

            //Retorno inválido
            INVALID = 0xffffffff
        }

        public string Code { get; set; }
        public string CodeWithWildcards { get; set; }
        public string Description { get; set; }
        public SIOTypeEnum Type { get; set; }
        public SIOCategoryEnum Category { get; set; }
        public string Time { get; set; }
        public bool WasRead { get; set; }

        public SIOCodeInfoReturnCode ReturnCode { get; set; }

        /// <summary>
        /// Builds a new instance from the listed properties; the strings are shared, but they are
        /// immutable, so changing one object leaves the other unchanged.
        /// </summary>
        public SIOCodeInfo Clone()
        {
            return new SIOCodeInfo
            {
                Code = Code,
                Description = Description,
                Type = Type,
                Category = Category,
                Time = Time,
                WasRead = WasRead,
                ReturnCode = ReturnCode
            };
        }

        /// <summary>
        /// Defaults to SUCCESS, unlike the other info types with return codes here; INVALID sets
        /// all 32 bits, not only the top one.
        /// </summary>
        public SIOCodeInfo()
        {
            ReturnCode = SIOCodeInfoReturnCode.SUCCESS;
        }
    }
}

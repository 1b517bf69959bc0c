/*
 * Reports whether the LIGHTSPEED node of the main config sets ENABLED, with false as fallback.
 */
using System.Collections.Generic;
using System.Xml;

using CyleNia.XML;

namespace EldeLio
{
    public static class Lightspeed
    {
        public static bool Enabled(List<XmlNode> mainConfig)
        {
            return mainConfig.Node("LIGHTSPEED").Property("ENABLED", false);
        }
    }
}

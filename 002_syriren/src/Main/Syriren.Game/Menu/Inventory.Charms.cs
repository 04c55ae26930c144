using Syriren.Engine.Graphics;
using Syriren.Engine.System.Localisation;
using Syriren.Game.Shop;

namespace Syriren.Game.Menu
{
    public partial class Inventory
    {
        private const string INVENTORY_CHARM_SEPARATOR = ", ";

        /// <summary>
        /// Adds the name of a charm the player owns to the charm lines of the inventory box.
        /// Names follow each other on a line until it would pass INVENTORY_CHARM_TEXT_MAX_WIDTH, then go on
        /// the next line.
        /// </summary>
        private void AddCharmInfo(ShopItems.ItemType i_itemType)
        {
            // Once every charm line is filled, any further charm names are dropped without notice.
            if (m_onCharmLine >= m_charmText.Length)
            {
                return;
            }

            string l_sCharm = LocManager.Singleton.GetString(ShopItems.ms_iCharmNames[(int)i_itemType]);

            if (m_charmText[m_onCharmLine].Length > 0)
            {
                string l_sLine = m_charmText[m_onCharmLine] + INVENTORY_CHARM_SEPARATOR + l_sCharm;
                // The width check includes the separator, so the joined line must fit within the
                // limit.
                if (Renderer.Singleton.MeasureString((int)FontData.FontType.FontType_Game, l_sLine).X <= INVENTORY_CHARM_TEXT_MAX_WIDTH)
                {
                    m_charmText[m_onCharmLine] = l_sLine;
                    return;
                }

                // When the name does not fit, it starts the next line. If no line is left, it is
                // dropped.
                m_onCharmLine++;
                if (m_onCharmLine >= m_charmText.Length)
                {
                    return;
                }
            }

            // A name on an empty line is never measured, so a single name wider than the limit is
            // still placed.
            m_charmText[m_onCharmLine] = l_sCharm;
        }
    }
}

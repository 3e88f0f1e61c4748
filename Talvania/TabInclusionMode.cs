/*
 * Declares three int-valued modes: Opened, All and Current.
 */
using System.Windows.Forms;

namespace Talvania
{
	enum TabInclusionMode:int
	{
		Opened=0,
		All=1,
		Current=2
	}

}

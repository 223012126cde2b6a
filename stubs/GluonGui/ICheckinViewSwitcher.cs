// Stand-in for Gluon's view switching: shows the check-in view with the given paths selected.
using System.Collections.Generic;

namespace GluonGui
{
    public interface ICheckinViewSwitcher
    {
        void ShowCheckinView(List<string> selectedPaths);
    }
}

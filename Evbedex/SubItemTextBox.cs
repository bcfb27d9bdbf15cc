using System.Windows.Forms;

namespace Evbedex {
}

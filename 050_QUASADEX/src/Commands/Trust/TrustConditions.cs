using QUASADEX.Attributes;
using QUASADEX.Common;
using QUASADEX.Data.Keys;

namespace QUASADEX.Commands.Trust;

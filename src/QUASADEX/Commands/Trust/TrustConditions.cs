using QUASADEX.Attributes;

namespace QUASADEX.Commands.Trust;

// Espace de noms importé par les fichiers existants, sans type utilisé.
namespace CyteNor.Core.LogCore.BusinessCase
{
}

namespace CyteNor.Core.Properties {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CyteNor.Core.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} doit ne pas être null.
        /// </summary>
        internal static string CheckNonNull {
            get {
                return ResourceManager.GetString("CheckNonNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} doit ne pas être null ou vide..
        /// </summary>
        internal static string CheckNonNullEtNonVide {
            get {
                return ResourceManager.GetString("CheckNonNullEtNonVide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le DeveloperLogManager a déjà été configuré. Il ne peut plus être configuré..
        /// </summary>
        internal static string DeveloperLogCustomLogManagerDejaConfigure {
            get {
                return ResourceManager.GetString("DeveloperLogCustomLogManagerDejaConfigure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur: aucune pile d&apos;appels correspondant à la méthode appelante.
        /// </summary>
        internal static string ErreurAucunePileAppelsMethodeAppelante {
            get {
                return ResourceManager.GetString("ErreurAucunePileAppelsMethodeAppelante", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une exception a été levée mais ne contient aucun message.
        /// </summary>
        internal static string ErreurLeveExceptionAucunMessage {
            get {
                return ResourceManager.GetString("ErreurLeveExceptionAucunMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le message a été écrit dans le log mais n&apos;a&apos;pas pu être ajouté au résultat.
        /// </summary>
        internal static string ErreurLogSafeExecute {
            get {
                return ResourceManager.GetString("ErreurLogSafeExecute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le LogManager a déjà été configuré. Il ne peut plus être configuré..
        /// </summary>
        internal static string LogCustomLogManagerDejaConfigure {
            get {
                return ResourceManager.GetString("LogCustomLogManagerDejaConfigure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le LogSecondaryManager a déjà été configuré. Il ne peut plus être configuré..
        /// </summary>
        internal static string LogSecondaryCustomLogManagerDejaConfigure {
            get {
                return ResourceManager.GetString("LogSecondaryCustomLogManagerDejaConfigure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à méthode inconnue.
        /// </summary>
        internal static string NomMethodeInconnue {
            get {
                return ResourceManager.GetString("NomMethodeInconnue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à thread.
        /// </summary>
        internal static string PlurielNiveau {
            get {
                return ResourceManager.GetString("PlurielNiveau", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} est {1}.
        /// </summary>
        internal static string ValeurResultat {
            get {
                return ResourceManager.GetString("ValeurResultat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} est une instance de {1}.
        /// </summary>
        internal static string ValeurResultatGenerique {
            get {
                return ResourceManager.GetString("ValeurResultatGenerique", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} n&apos;est pas une instance de {1}.
        /// </summary>
        internal static string ValeurResultatGeneriqueInvalide {
            get {
                return ResourceManager.GetString("ValeurResultatGeneriqueInvalide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} est une {1} avec ses éléments suivants :\n\t {2}.
        /// </summary>
        internal static string ValeurResultatGeneriqueValeurListe {
            get {
                return ResourceManager.GetString("ValeurResultatGeneriqueValeurListe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} est une {1} avec ses {2} éléments suivants :\n\t {3}.
        /// </summary>
        internal static string ValeurResultatGeneriqueValeurListePluriel {
            get {
                return ResourceManager.GetString("ValeurResultatGeneriqueValeurListePluriel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} est une {1} à null.
        /// </summary>
        internal static string ValeurResultatGeneriqueValeurNull {
            get {
                return ResourceManager.GetString("ValeurResultatGeneriqueValeurNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} est valide.
        /// </summary>
        internal static string ValeurResultatGeneriqueValide {
            get {
                return ResourceManager.GetString("ValeurResultatGeneriqueValide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} est {1}.
        /// </summary>
        internal static string ValeurResultatInvalide {
            get {
                return ResourceManager.GetString("ValeurResultatInvalide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} est {1}.
        /// </summary>
        internal static string ValeurResultatValide {
            get {
                return ResourceManager.GetString("ValeurResultatValide", resourceCulture);
            }
        }
    }
}

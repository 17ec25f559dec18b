/*
 * Turns one log request into a log4net LoggingEvent carrying the custom properties that
 * Log4NetCustomConfiguration's conversion patterns read. PrepareAndAddLog first resolves the
 * calling method, either from the given expression or through ReflectionTools.GetMethodeAppelante,
 * and names the logger after that method's type. Only if that logger is enabled for the level does
 * it format the message and fill in the user, application, module and custom values from
 * CyteNor.Core.LogCore.LogManager. AddLog then stores each value as an event property and passes
 * the event to the logger.
 */
using CyteNor.Core.Helpers;
using CyteNor.Core.LogCore;
using CyteNor.Core.LogCore.BusinessCase;
using CyteNor.Core.StringTools;
using CyteNor.Core.StringTools.StringExtractor;
using CyteNor.Core.SystemTools;
using log4net;
using log4net.Core;
using System;
using System.Globalization;
using System.Linq.Expressions;

namespace CyteNor.Core.Logger.log4netConfig
{
    public class Log4NetLogCommon
    {
        public static void PrepareAndAddLog(Level niveau, MessageFormat messageAFormater, string applicationUserId, Exception exception, Expression<Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = CyteNor.Core.LogCore.LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            string methodeDetails = string.Empty;
            // Example: with no expression and niveau Error, the level name "ERROR" is lowered and
            // title-cased to "Error" before being passed to GetMethodeAppelante.
            Resultat<ReflectionTools.MethodeExecuteeInformation> methodeInformationsResultat = methode != null
                                        ? ReflectionTools.ExtractionDesInformationsDeLaMethode(methode)
                                        : ReflectionTools.GetMethodeAppelante(
                                            CultureInfo.CurrentCulture.TextInfo.ToTitleCase(niveau.ToString().ToLower()));

            Type typeDeLaClasseAppelante;
            if (methodeInformationsResultat.IsValid)
            {
                ReflectionTools.MethodeExecuteeInformation methodeInformation = methodeInformationsResultat.Valeur;
                typeDeLaClasseAppelante = methodeInformation.TypeDeLaClasse;
                methodeDetails = methodeInformation.ToLogString();
            }
            else
            {
                // When no method information is available, the event is logged under this class's
                // own type and the method-detail property is left unset.
                typeDeLaClasseAppelante = typeof(Log4NetLogCommon);
            }

            // The logger is named after the caller's type, so level settings for that type in the
            // hierarchy decide the check below.
            ILog logger = log4net.LogManager.GetLogger(typeDeLaClasseAppelante);

            // Fonctionne si la configuration n'a pas été enregistrée dans le config mais par le code. On s'assure que le log est créé au bout d'un moment.
            if (logger.Logger.IsEnabledFor(niveau))
            {
                // Formatting and the LogManager lookups happen only for enabled levels, so
                // disabled levels cost no string building.
                string messageLog = messageAFormater.ExecuteFormat();
                if (string.IsNullOrWhiteSpace(applicationUserId))
                {
                    applicationUserId = CyteNor.Core.LogCore.LogManager.GetApplicationUserId();
                }

                string nomDeLApplication = CyteNor.Core.LogCore.LogManager.GetNomDeLApplication();
                if (nomDuModule == null)
                {
                    // An explicit module wins; otherwise the module is looked up from the calling
                    // type.
                    nomDuModule = CyteNor.Core.LogCore.LogManager.GetModuleLogForType(typeDeLaClasseAppelante);
                }
                
                string champCustom = CyteNor.Core.LogCore.LogManager.GetChampCustom();

                AddLog(logger, niveau, messageLog, exception, typeDeLaClasseAppelante, nomDeLApplication, applicationUserId,
                       methodeDetails, champCustom, nomDuModule, typeErreur, codeErreur);
            }
        }

        private static void AddLog(ILog log, Level niveau, string message, Exception exception, Type typeClasseAppelante, string nomDeLApplication, string applicationUserId, string methodDetail, string champCustom, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = CyteNor.Core.LogCore.LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            // The caller's type is passed as the event's declaring type; each optional property
            // below is set only when it has a value.
            LoggingEvent le = new LoggingEvent(typeClasseAppelante, log.Logger.Repository, log.Logger.Name, niveau, message, exception);
            if (!string.IsNullOrWhiteSpace(nomDeLApplication))
            {
                le.Properties[Log4NetCustomConfiguration.CUSTOM_PROPERTY_NOMDELAPPLICATION] = nomDeLApplication;
            }

            if (!string.IsNullOrWhiteSpace(methodDetail))
            {
                le.Properties[Log4NetCustomConfiguration.CUSTOM_PROPERTY_METHOD_DETAILS] = methodDetail;
            }

            if (!string.IsNullOrWhiteSpace(applicationUserId))
            {
                le.Properties[Log4NetCustomConfiguration.CUSTOM_PROPERTY_APPLICATION_USER_ID] = applicationUserId;
            }

            if (le.ExceptionObject != null)
            {
                // Reads the exception from the event, so the exception-message column holds only
                // Message, while %exception renders the whole exception.
                le.Properties[Log4NetCustomConfiguration.CUSTOM_PROPERTY_EXCEPTION_MESSAGE] = le.ExceptionObject.Message;
            }

            if (!string.IsNullOrWhiteSpace(champCustom))
            {
                le.Properties[Log4NetCustomConfiguration.CUSTOM_PROPERTY_CHAMPCUSTOM] = champCustom;
            }

            if (!string.IsNullOrWhiteSpace(codeErreur))
            {
                le.Properties[Log4NetCustomConfiguration.CUSTOM_PROPERTY_CODE_ERREUR] = codeErreur;
            }

            if (nomDuModule != null)
            {
                le.Properties[Log4NetCustomConfiguration.CUSTOM_PROPERTY_NOMDUMODULE] = nomDuModule.GetNomDuModule();
            }

            // These three properties are set on every event: the error type name, the machine
            // name, and the current account as "user (domain)".
            le.Properties[Log4NetCustomConfiguration.CUSTOM_PROPERTY_TYPEERREUR] = typeErreur.ToString();
            le.Properties[Log4NetCustomConfiguration.CUSTOM_PROPERTY_MACHINENAME] = System.Environment.MachineName;
            le.Properties[Log4NetCustomConfiguration.CUSTOM_PROPERTY_UTILISATEUR] = string.Format("{0} ({1})",
                                                                                    System.Environment.UserName,
                                                                                    System.Environment.UserDomainName);

            // With log4net's default additivity, the event reaches the root appenders added by
            // Log4NetCustomConfiguration, and their filters choose where it is written.
            log.Logger.Log(le);
        }
    }
}

/*
 * Supplies the update dialog's UI strings in one of nine languages, chosen at construction by an
 * exact, case-sensitive ID such as "CHS", "ENGLISH" or "KOREAN". Every language block adds the
 * same six string IDs. An unknown language ID leaves the table empty, and each lookup then returns
 * the ID itself, so the UI shows the raw key rather than failing.
 */
using System;
using System.Collections.Generic;

namespace Sollano.Tools.Mlang
{
	public class MLG_PPUPDATEPROCLANG
	{
		//**********************************
		// FIELD
		//**********************************
		Dictionary<string, string> m_LangStrings;

		/// <summary>
		/// A null langIDStr throws a NullReferenceException on the first CompareTo in InitString.
		/// </summary>
		public MLG_PPUPDATEPROCLANG( string langIDStr )
		{
			InitString( langIDStr );
        }

		/// <summary>
		/// For example, with "GERMAN", "PP_UPDATE" gives "Aktualisieren"; with an ID such as
		/// "DUTCH", which matches no block, it gives "PP_UPDATE" back unchanged.
		/// </summary>
		public string GetStringByID( string strID )
		{

			string strLangIDString = "";
			// A null strID makes TryGetValue throw ArgumentNullException; the null check only
			// guards the table itself.
			if ( m_LangStrings != null && m_LangStrings.TryGetValue( strID, out strLangIDString ) == true )
			{
				return strLangIDString;
			}
			else
			{
				return strID;
			}
		}

		/// <summary>
		/// Returns 1 when a language block matched and 0 otherwise; the constructor ignores the
		/// result.
		/// </summary>
		int InitString( string langIDStr )
		{
			int ret = 0;
			if ( m_LangStrings == null )
				m_LangStrings = new Dictionary<string, string>();

			if ( m_LangStrings != null )
			{
				// Clearing first means each call starts from an empty table, since Dictionary.Add
				// throws ArgumentException on a key added twice.
				m_LangStrings.Clear();
				//語系 - 簡體中文
				if ( langIDStr.CompareTo( "CHS" ) == 0 )
				{
					// Any block that gains a new string ID needs it in every other block too, or
					// that language falls back to showing the raw ID.
					m_LangStrings.Add( "PP_NOT_NOW", "现在不要" );
					m_LangStrings.Add( "PP_UPDATE", "更新" );
					m_LangStrings.Add( "PP_NEVER_SHOW", "不要安装更新，别再提醒我" );
                    m_LangStrings.Add("PP_THE_LATEST_VERSION", "最新版本");
                    m_LangStrings.Add("PP_RELEASE_NOTE", "新版本说明");
                    m_LangStrings.Add("PP_IS_READY_TO_INSTALL_NOW", "已经准备好安装");
					ret = 1;
				}
				//語系 - 繁體中文
				else if ( langIDStr.CompareTo( "CHT" ) == 0 )
				{
					m_LangStrings.Add( "PP_NOT_NOW", "現在不要" );
					m_LangStrings.Add( "PP_UPDATE", "更新" );
					m_LangStrings.Add( "PP_NEVER_SHOW", "不安裝更新，別再提醒我" );
                    m_LangStrings.Add("PP_THE_LATEST_VERSION", "最新版本");
                    m_LangStrings.Add("PP_RELEASE_NOTE", "新版本說明");
                    m_LangStrings.Add("PP_IS_READY_TO_INSTALL_NOW", "已經準備好安裝");
					ret = 1;
				}
				//語系 - 英語
				else if ( langIDStr.CompareTo( "ENGLISH" ) == 0 )
				{
					m_LangStrings.Add( "PP_NOT_NOW", "Not now" );
                    m_LangStrings.Add("PP_UPDATE", "Update");
                    m_LangStrings.Add("PP_NEVER_SHOW", "Do not update.  Don't ask me again.");
                    m_LangStrings.Add("PP_THE_LATEST_VERSION", "The latest version");
                    m_LangStrings.Add("PP_RELEASE_NOTE", "What's new ?");
                    m_LangStrings.Add("PP_IS_READY_TO_INSTALL_NOW", "is ready to install now.");
					ret = 1;
				}
                //語系 - Korean
                else if (langIDStr.CompareTo("KOREAN") == 0)
				{
					m_LangStrings.Add("PP_NOT_NOW", "지금은 그만");
					m_LangStrings.Add("PP_UPDATE", "업데이트");
					m_LangStrings.Add("PP_NEVER_SHOW", "업데이트 하지 않습니다. 다시 보지 않기.");
					m_LangStrings.Add("PP_THE_LATEST_VERSION", "최신 버전");
					m_LangStrings.Add("PP_RELEASE_NOTE", "릴리즈 노트");
					m_LangStrings.Add("PP_IS_READY_TO_INSTALL_NOW", "이제 설치할 준비가 되었습니다.");
					ret = 1;
				}
				//語系 - 日本語
				else if (langIDStr.CompareTo("JAPANESE") == 0)
				{
					m_LangStrings.Add("PP_NOT_NOW", "今はしません");
					m_LangStrings.Add("PP_UPDATE", "更新");
					m_LangStrings.Add("PP_NEVER_SHOW", "更新しません。次回から表示しません。");
					m_LangStrings.Add("PP_THE_LATEST_VERSION", "最終バージョン");
					m_LangStrings.Add("PP_RELEASE_NOTE", "ノートをリリースする");
					m_LangStrings.Add("PP_IS_READY_TO_INSTALL_NOW", "インストールする準備ができました。");
					ret = 1;
				}
				//語系 - 法語
				else if (langIDStr.CompareTo("FRENCH") == 0)
				{
					m_LangStrings.Add("PP_NOT_NOW", "Pas maintenant");
					m_LangStrings.Add("PP_UPDATE", "Mettre à jour");
					m_LangStrings.Add("PP_NEVER_SHOW", "Ne pas mettre à jour. Ne plus afficher.");
					m_LangStrings.Add("PP_THE_LATEST_VERSION", "La dernière version");
					m_LangStrings.Add("PP_RELEASE_NOTE", "Note d’information");
					m_LangStrings.Add("PP_IS_READY_TO_INSTALL_NOW", "est prêt à être installé maintenant.");
					ret = 1;
				}
				//語系 - 德語
				else if (langIDStr.CompareTo("GERMAN") == 0)
				{
					m_LangStrings.Add("PP_NOT_NOW", "Nicht jetzt");
					m_LangStrings.Add("PP_UPDATE", "Aktualisieren");
					m_LangStrings.Add("PP_NEVER_SHOW", "Nicht aktualisieren. Niemals wieder zeigen.");
					m_LangStrings.Add("PP_THE_LATEST_VERSION", "Die neueste Version");
					m_LangStrings.Add("PP_RELEASE_NOTE", "Veröffentlichungshinweis");
					m_LangStrings.Add("PP_IS_READY_TO_INSTALL_NOW", "ist jetzt zur Installation bereit.");
					ret = 1;
				}
				//語系 - 義語
				else if (langIDStr.CompareTo("ITALIAN") == 0)
				{
					m_LangStrings.Add("PP_NOT_NOW", "Non adesso");
					m_LangStrings.Add("PP_UPDATE", "Aggiornare");
					m_LangStrings.Add("PP_NEVER_SHOW", "Non aggiornare. Non mostrare di nuovo.");
					m_LangStrings.Add("PP_THE_LATEST_VERSION", "L'ultima versione");
					m_LangStrings.Add("PP_RELEASE_NOTE", "Nota di rilascio");
					m_LangStrings.Add("PP_IS_READY_TO_INSTALL_NOW", "è pronto per l'installazione ora.");
					ret = 1;
				}
				//語系 - 西語
				else if (langIDStr.CompareTo("SPANISH") == 0)
				{
					m_LangStrings.Add("PP_NOT_NOW", "No ahora");
					m_LangStrings.Add("PP_UPDATE", "Actualización");
					m_LangStrings.Add("PP_NEVER_SHOW", "No actualizar. No mostrar de nuevo.");
					m_LangStrings.Add("PP_THE_LATEST_VERSION", "La última versión");
					m_LangStrings.Add("PP_RELEASE_NOTE", "Notas de la versión");
					m_LangStrings.Add("PP_IS_READY_TO_INSTALL_NOW", "está preparado para instalar ahora.");
					ret = 1;
				}
            }
			return ret;
		}
	}

}

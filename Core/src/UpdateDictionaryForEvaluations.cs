/*
 * Writes evaluation names into the application's language resource dictionary. It picks the merged
 * dictionary loaded from the TranslationTier lang resource, takes a two-letter language code from
 * its file name, and then adds or overwrites one entry per evaluation row. The key is the row's
 * name and the value is its "name" plus code column.
 */
namespace Core {
	using System;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Windows;

	public class UpdateDictionaryForEvaluations {
		public UpdateDictionaryForEvaluations(DataTable evaluationsDT) {
			// First throws InvalidOperationException when no merged dictionary has that source.
			ResourceDictionary appResDic = Application.Current.Resources.MergedDictionaries.Where(d => d.Source != null && d.Source.OriginalString.StartsWith(@"pack://application:,,,/TranslationTier;component/Resources/lang.")).First();
			string dictName = Path.GetFileNameWithoutExtension(appResDic.Source.AbsolutePath);
			string lang = "en";
			// For example, "lang.ru-RU" splits to "ru-RU", Remove(2) gives "ru", and the column
			// read becomes "nameru". A file name without a dot keeps "en".
			if (dictName.Split('.').Length != 1) {
				lang = dictName.Split('.')[1].Remove(2).ToLower();
			}

			// Existing keys are overwritten and new keys are added, so running this again with the
			// same data leaves the dictionary as it was.
			foreach (DataRow itemRow in evaluationsDT.Rows) {
				if (appResDic.Contains(itemRow["name"].ToString())) {
					appResDic[itemRow["name"].ToString()] = itemRow["name" + lang].ToString();
				} else {
					appResDic.Add(itemRow["name"].ToString(), itemRow["name" + lang].ToString());
				}
			}
		}
	}
}

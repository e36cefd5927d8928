/// <summary>
/// Turns each voice field of a card voice record into a "Voice/{key}" resource path, and returns
/// null when the key is null, empty or "0".
/// </summary>
public static class MstCardVoiceExtension {
	public static string GetSortieVoiceKey(this Data.Gen.MstCardVoice info) {
		return GetVoiceKey(info.mcv_sortie_motion_key);
	}

	public static string GetFinishVoiceKey(this Data.Gen.MstCardVoice info) {
		return GetVoiceKey(info.mcv_finish_key);
	}

	public static string GetDeathVoiceKey(this Data.Gen.MstCardVoice info) {
		return GetVoiceKey(info.mcv_death_key);
	}

	public static string GetEscapeVoiceKey(this Data.Gen.MstCardVoice info) {
		return GetVoiceKey(info.mcv_escape_key);
	}

	public static string GetUnisonVoiceKey(this Data.Gen.MstCardVoice info) {
		return GetVoiceKey(info.mcv_unison_attack_key);
	}

	public static string GetVoiceKey(string key) {
		return (!string.IsNullOrEmpty(key) && key != "0")
			? string.Format("Voice/{0}", key)
			: null;
	}
}

// Stand-in for Valheim's input, console, camera, HUD messages and Localization (game).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

// The buttons the host holds this frame; there is no joystick.
public partial class ZInput
{
    private static HashSet<string> s_held = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    private static HashSet<string> s_pressed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public static bool GetButton(string name) => s_held.Contains(name);
    public static bool GetButtonDown(string name) => s_pressed.Contains(name);
    public static float GetJoyLeftStickX() => 0f;
    public static float GetJoyLeftStickY() => 0f;

    // Stand-in only: sets the held buttons for this frame; one not held the frame before counts as newly pressed.
    public static void SetButtons(params string[] held)
    {
        var next = new HashSet<string>(held, StringComparer.OrdinalIgnoreCase);
        s_pressed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (string button in next) if (!s_held.Contains(button)) s_pressed.Add(button);
        s_held = next;
    }
}

// Commands by name (filled by the mod library); AddString prints to standard output.
public partial class Terminal : MonoBehaviour
{
    public static readonly Dictionary<string, Action<string[], Terminal>> commands =
        new Dictionary<string, Action<string[], Terminal>>(StringComparer.OrdinalIgnoreCase);

    public void TryRunCommand(string text)
    {
        string[] words = (text ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        if (commands.TryGetValue(words[0], out var run)) run(words[1..], this);
        else AddString("Unknown command: " + words[0]);
    }

    public void AddString(string text) { System.Console.WriteLine(text); }
}

// A third-person camera behind the local player. Each frame (LateUpdate): UpdateFOV, then GetCameraPosition, and the
// camera's transform takes the result.
public partial class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public float m_fov = 65f;
    public float m_distance = 4f;
    public float m_height = 2f;
    public float m_currentFov = 65f; // the game keeps this on its Camera
    public float m_shake;
    private bool m_tempFovActive;
    private float m_tempFov;
    private float m_tempFovTime;

    private void Awake() { instance = this; m_currentFov = m_fov; }
    private void OnDestroy() { if (instance == this) instance = null; }

    private void LateUpdate()
    {
        UpdateFOV();
        GetCameraPosition(Time.deltaTime, out Vector3 pos, out Quaternion rot);
        transform.position = pos;
        transform.rotation = rot;
    }

    public void SetTempFOV(float fov, float time) { m_tempFovActive = true; m_tempFov = fov; m_tempFovTime = time; }
    public void ResetTempFOV() { m_tempFovActive = false; }

    // Eases the field of view toward the temporary one (over its time) or back to m_fov.
    public void UpdateFOV()
    {
        float target = m_tempFovActive ? m_tempFov : m_fov;
        float time = m_tempFovActive ? m_tempFovTime : 0.1f;
        m_currentFov = Mathf.Lerp(m_currentFov, target, Mathf.Clamp01(Time.deltaTime / Mathf.Max(time, 0.0001f)));
    }

    public void GetCameraPosition(float dt, out Vector3 pos, out Quaternion rot)
    {
        Player player = Player.m_localPlayer;
        if (player == null) { pos = transform.position; rot = transform.rotation; return; }
        rot = player.transform.rotation;
        pos = player.transform.position + Vector3.up * m_height - rot * Vector3.forward * m_distance;
    }

    // Keeps the strongest shake felt within range.
    public void AddShake(Vector3 point, float range, float strength, bool continuous)
    {
        if ((point - transform.position).magnitude <= range) m_shake = Mathf.Max(m_shake, strength);
    }
}

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public void ShowMessage(MessageType type, string text)
    {
        System.Console.WriteLine("[" + type + "] " + Localization.instance.Localize(text));
    }
}

// The selected language, the vanilla words the mod uses and the words Jotunn adds; unknown $tokens come back as they are.
public partial class Localization
{
    public static Localization instance { get; } = new Localization();
    private string m_language = "English";

    private static readonly Dictionary<string, Dictionary<string, string>> Words = new Dictionary<string, Dictionary<string, string>>
    {
        ["hud_ready"] = new Dictionary<string, string>
        {
            ["English"] = "Ready", ["Swedish"] = "Redo", ["French"] = "Prêt", ["Italian"] = "Pronto", ["German"] = "Bereit",
            ["Spanish"] = "Listo", ["Russian"] = "Готово", ["Romanian"] = "Gata", ["Bulgarian"] = "Готово",
            ["Macedonian"] = "Подготвено", ["Finnish"] = "Valmis", ["Danish"] = "Klar", ["Norwegian"] = "Klar",
            ["Icelandic"] = "Tilbúið", ["Turkish"] = "Hazır", ["Lithuanian"] = "Paruošta", ["Czech"] = "Připraveno",
            ["Hungarian"] = "Kész", ["Slovak"] = "Pripravené", ["Polish"] = "Gotowe", ["Dutch"] = "Klaar",
            ["Portuguese_European"] = "Pronto", ["Portuguese_Brazilian"] = "Pronto", ["Chinese"] = "就绪",
            ["Chinese_Trad"] = "就緒", ["Japanese"] = "準備完了", ["Korean"] = "준비됨", ["Hindi"] = "तैयार",
            ["Thai"] = "พร้อม", ["Croatian"] = "Spremno", ["Georgian"] = "მზადაა", ["Greek"] = "Έτοιμο",
            ["Serbian"] = "Спремно", ["Ukrainian"] = "Готово", ["Latvian"] = "Gatavs"
        }
    };

    // Jotunn feeds the mod's words in here, so the game shows them like its own.
    public void AddWord(string key, string language, string value)
    {
        if (!Words.TryGetValue(key, out var word)) Words[key] = word = new Dictionary<string, string>();
        word[language] = value;
    }

    public string GetSelectedLanguage() => m_language;
    public void SetLanguage(string language) { m_language = language; }

    // Replaces each known $token with the selected language's word, else the English one.
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        return Regex.Replace(text, @"\$([A-Za-z0-9_]+)", match =>
            Words.TryGetValue(match.Groups[1].Value, out var word)
                && (word.TryGetValue(m_language, out string local) || word.TryGetValue("English", out local)) ? local : match.Value);
    }
}

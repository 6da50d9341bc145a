/*
 * Central input gate: each query reads the Input System keyboard or mouse, or, when Bot is set,
 * returns the matching Bot* field, which this class only reads. Gameplay polls these every frame,
 * so the pressed/held split matters: Jump, Use, Sayi, Esc and the F-keys fire only on the frame a
 * key goes down, while Move, Attack, Skill, Heavy and Shift report a held state. InsanGirdisi
 * ignores Bot and looks at the physical devices. Device reads are guarded against a missing
 * keyboard or mouse and return false, zero or a zero vector in that case.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

public static class In
{
    /// <summary>
    /// When true, most queries return the Bot* fields instead of device state; Look, Scroll and
    /// Sayi return zero, and Dodge depends on this flag entirely.
    /// </summary>
    public static bool Bot;
    public static bool BotAttack;
    public static bool BotSkill;
    public static bool BotDodge;
    public static bool BotHeavy;
    public static bool BotJump;
    public static bool BotUse;
    public static bool BotShift;
    public static bool Elle;
    public static Vector2 BotMove;
    /// <summary>
    /// F10 and F12 ignore Bot and report only the frame the key goes down.
    /// </summary>
    public static bool F10() { return Keyboard.current != null && Keyboard.current.f10Key.wasPressedThisFrame; }
    public static bool F12() { return Keyboard.current != null && Keyboard.current.f12Key.wasPressedThisFrame; }
    // GERÇEK giriş (oyuncu) — bot hariç; sahnedeyken canlı.
    public static bool InsanGirdisi(bool fareBakis) {
        // Any held movement, skill, jump, shift or use key, or either mouse button, counts. With
        // fareBakis, mouse motion counts only when this frame's delta is longer than 3 (squared
        // length above 9), so small jitter is ignored.
        Keyboard k = Keyboard.current; Mouse m = Mouse.current;
        if (k!=null && (k.wKey.isPressed||k.aKey.isPressed||k.sKey.isPressed||k.dKey.isPressed||
          k.upArrowKey.isPressed||k.downArrowKey.isPressed||k.leftArrowKey.isPressed||k.rightArrowKey.isPressed||
          k.qKey.isPressed||k.spaceKey.isPressed||k.leftShiftKey.isPressed||k.eKey.isPressed)) return true;
        if (m!=null && (m.leftButton.isPressed || m.rightButton.isPressed)) return true;
        if (fareBakis && m!=null && m.delta.ReadValue().sqrMagnitude>9f) return true;
        return false;
    }
    public static Vector2 Move() {
        if (Bot) return BotMove;
        // Each axis is -1, 0 or 1: opposite keys cancel, and a diagonal such as W+D gives (1,1),
        // length about 1.41, because the vector is not normalized.
        float x=0,y=0; Keyboard k=Keyboard.current;
        if(k!=null){if(k.aKey.isPressed||k.leftArrowKey.isPressed)x-=1;if(k.dKey.isPressed||k.rightArrowKey.isPressed)x+=1;
          if(k.sKey.isPressed||k.downArrowKey.isPressed)y-=1;if(k.wKey.isPressed||k.upArrowKey.isPressed)y+=1;}
        return new Vector2(x,y);
    }
    public static bool Attack() { if (Bot) return BotAttack; return Mouse.current != null && Mouse.current.leftButton.isPressed; }
    public static bool Skill() { if (Bot) return BotSkill; return Keyboard.current != null && Keyboard.current.qKey.isPressed; }
    public static bool Heavy() { if (Bot) return BotHeavy; return Mouse.current != null && Mouse.current.rightButton.isPressed; }
    public static bool Shift() { if (Bot) return BotShift; return Keyboard.current != null && (Keyboard.current.leftShiftKey.isPressed || Keyboard.current.rightShiftKey.isPressed); }
    public static bool Jump() { if (Bot) return BotJump; return Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame; }
    /// <summary>
    /// Returns 1 to 5 for a top-row or numpad digit pressed this frame, else 0. If several go down
    /// in the same frame, the lowest digit wins because the checks run from 1 upward. Under Bot the
    /// result is always 0.
    /// </summary>
    public static int Sayi() {
        if (Bot) return 0; Keyboard k=Keyboard.current; if(k==null) return 0;
        if(k.digit1Key.wasPressedThisFrame||k.numpad1Key.wasPressedThisFrame)return 1;
        if(k.digit2Key.wasPressedThisFrame||k.numpad2Key.wasPressedThisFrame)return 2;
        if(k.digit3Key.wasPressedThisFrame||k.numpad3Key.wasPressedThisFrame)return 3;
        if(k.digit4Key.wasPressedThisFrame||k.numpad4Key.wasPressedThisFrame)return 4;
        if(k.digit5Key.wasPressedThisFrame||k.numpad5Key.wasPressedThisFrame)return 5; return 0;
    }
    public static bool Use() { if (Bot) return BotUse; return Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame; }
    /// <summary>
    /// No key maps to Dodge; with Bot false it is always false.
    /// </summary>
    public static bool Dodge() { return Bot && BotDodge; }
    /// <summary>
    /// Under bot control Escape is ignored unless Oto is also set.
    /// </summary>
    public static bool Esc() { if (Bot && !Oto) return false; return Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame; }
    public static Vector2 Look() { if (Bot) return Vector2.zero; if (Mouse.current == null) return Vector2.zero; return Mouse.current.delta.ReadValue(); }
    public static float Scroll() { if (Bot) return 0; if (Mouse.current == null) return 0; return Mouse.current.scroll.ReadValue().y; }
    /// <summary>
    /// ClickDown and MousePos read the mouse even when Bot is set.
    /// </summary>
    public static bool ClickDown() { return Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame; }
    public static Vector2 MousePos() { if (Mouse.current == null) return Vector2.zero; return Mouse.current.position.ReadValue(); }
    public static bool Oto;
}

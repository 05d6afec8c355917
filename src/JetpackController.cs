/*
 * Gives the body a fuel-limited hover. On each physics tick on the client that owns the body, it
 * either refills fuel on the ground, or spends fuel while Jump is held in the air to drive
 * vertical speed toward a configured rise speed and steer, or slowly refills after a pause.
 * FixedUpdate writes Fuel and Thrusting, and OnGUI reads them to draw a centred bar that fades in
 * while the tank is below full or thrust is on. MaxFuel reads the plugin's config entry on every
 * access, so the config must be bound before any such body starts.
 */
using RoR2;
using UnityEngine;

namespace Scrapjack
{
    // Duct-Tape Jetpack: hold Jump in the air to hover with a small fuel tank that refills on the
    // ground, and slowly in the air after a short pause. Steering while flying is capped at a
    // multiple of move speed. A fuel gauge is drawn in OnGUI.
    [RequireComponent(typeof(CharacterBody))]
    public class JetpackController : MonoBehaviour
    {
        /// <summary>
        /// Change in vertical speed per second: a body falling at -20 reaches the default +11 in
        /// about 31/110 ≈ 0.28 s.
        /// </summary>
        const float ThrustAcceleration = 110f;
        /// <summary>
        /// Fuel-seconds gained per second on the ground, so an empty 4 s tank refills in 2.5 s.
        /// </summary>
        const float RefillPerSecond = 1.6f;
        const float AirSteerAcceleration = 45f;
        const float AirSteerSpeedMult = 1.5f;
        const float AirRefillDelay = 0.6f;
        const float PuffInterval = 0.12f;

        CharacterBody body;
        CharacterMotor motor;
        InputBankTest input;

        public float Fuel { get; private set; }
        public float MaxFuel => ScrapjackPlugin.JetFuelSeconds.Value;
        public bool Thrusting { get; private set; }

        float puffTimer;
        float sinceThrust;
        float gaugeAlpha;
        static Texture2D pixel;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            input = GetComponent<InputBankTest>();
        }

        /// <summary>
        /// Runs in Start, so the tank begins full at whatever MaxFuel the config holds at that
        /// moment.
        /// </summary>
        void Start() => Fuel = MaxFuel;

        void FixedUpdate()
        {
            // Only the instance with authority simulates; on other instances Fuel and Thrusting
            // keep their last values.
            if (!body || !motor || !input || !body.hasEffectiveAuthority) return;
            float dt = Time.fixedDeltaTime;
            // Cleared every tick, so Thrusting is true only on ticks where thrust was applied.
            Thrusting = false;

            if (motor.isGrounded)
            {
                Fuel = Mathf.Min(MaxFuel, Fuel + RefillPerSecond * dt);
                return;
            }

            if (input.jump.down && Fuel > 0f)
            {
                Thrusting = true;
                sinceThrust = 0f;
                // One second of hover spends one unit of fuel, clamped at zero.
                Fuel = Mathf.Max(0f, Fuel - dt);
                float targetY = ScrapjackPlugin.JetHoverRiseSpeed.Value;
                var vel = motor.velocity;
                // MoveTowards both damps a faster rise and lifts a fall toward targetY, so speed
                // settles at targetY rather than building without limit.
                vel.y = Mathf.MoveTowards(vel.y, targetY, ThrustAcceleration * dt);

                // steer while flying, capped at a multiple of move speed
                Vector3 moveInput = input.moveVector;
                moveInput.y = 0f;
                if (moveInput.sqrMagnitude > 0.01f)
                {
                    var horiz = new Vector3(vel.x, 0f, vel.z);
                    Vector3 target = moveInput.normalized * body.moveSpeed * AirSteerSpeedMult;
                    // Pushes only while speed along the input is under the cap. At moveSpeed 7.5
                    // the cap is 11.25, so faster motion in that direction from boosts or recoil
                    // is not pulled back.
                    if (Vector3.Dot(horiz, target.normalized) < target.magnitude)
                        horiz = Vector3.MoveTowards(horiz, target, AirSteerAcceleration * dt);
                    vel.x = horiz.x;
                    vel.z = horiz.z;
                }
                motor.velocity = vel;

                puffTimer -= dt;
                if (puffTimer <= 0f)
                {
                    puffTimer = PuffInterval;
                    EffectManager.SpawnEffect(Assets.JetPuff,
                        new EffectData { origin = body.footPosition, scale = 0.6f }, true);
                }
            }
            else
            {
                // sinceThrust is reset only by thrusting, not by landing.
                sinceThrust += dt;
                if (sinceThrust > AirRefillDelay)
                    Fuel = Mathf.Min(MaxFuel, Fuel + RefillPerSecond * 0.25f * dt);
            }
        }

        void OnGUI()
        {
            // Drawing only on Repaint keeps the bar from being drawn once per GUI event.
            if (Event.current.type != EventType.Repaint) return;
            var hc = body ? body.healthComponent : null;
            if (!body || !body.isPlayerControlled || !body.hasEffectiveAuthority || !hc || !hc.alive) return;
            if (Time.timeScale == 0f) return;

            float fraction = MaxFuel > 0f ? Fuel / MaxFuel : 0f;
            // Fades in fast (8 per second) and out slowly (1.5 per second), so the bar is gone
            // about 0.67 s after the tank fills.
            float targetAlpha = (fraction < 0.999f || Thrusting) ? 1f : 0f;
            gaugeAlpha = Mathf.MoveTowards(gaugeAlpha, targetAlpha, Time.unscaledDeltaTime * (targetAlpha > gaugeAlpha ? 8f : 1.5f));
            if (gaugeAlpha <= 0.01f) return;

            // One 1×1 white texture is shared by all instances and tinted through GUI.color for
            // every rectangle.
            if (!pixel)
            {
                pixel = new Texture2D(1, 1);
                pixel.SetPixel(0, 0, Color.white);
                pixel.Apply();
            }
            // Sizes are authored for a 1080-pixel-tall screen. At 2160 the bar is 280×18 with a
            // 4-pixel border, 140 pixels below centre.
            float s = Screen.height / 1080f;
            float w = 140f * s, h = 9f * s, b = 2f * s;
            float x = (Screen.width - w) * 0.5f;
            float y = Screen.height * 0.5f + 70f * s;
            Color old = GUI.color;
            GUI.color = new Color(0f, 0f, 0f, 0.65f * gaugeAlpha);
            GUI.DrawTexture(new Rect(x - b, y - b, w + b * 2, h + b * 2), pixel);
            Color c = fraction > 0.25f
                ? new Color(1f, 0.6f, 0.15f)
                : Color.Lerp(new Color(1f, 0.15f, 0.1f), new Color(1f, 0.6f, 0.15f), fraction / 0.25f);
            // An empty tank pulses its alpha between 0 and 1 on unscaled time.
            if (fraction <= 0.001f)
                c.a = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 12f);
            c.a *= gaugeAlpha;
            GUI.color = c;
            GUI.DrawTexture(new Rect(x, y, w * fraction, h), pixel);
            GUI.color = new Color(0f, 0f, 0f, 0.5f * gaugeAlpha);
            for (int i = 1; i < 4; i++)
                GUI.DrawTexture(new Rect(x + w * i / 4f - 0.5f * s, y, 1f * s, h), pixel);
            GUI.color = old;
        }
    }
}

/*
 * Callback signature that takes one untyped state object, for timer-style callbacks.
 */
namespace SynoTix.Core.Services
{
    delegate void TimerCallback(object state);
}

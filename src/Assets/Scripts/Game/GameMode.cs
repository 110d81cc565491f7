// 关卡模式: SubLevelScreen sets Normal, PlayGroundScreen reads Solo, CoreController saves under Easy: one mode
public enum GameMode
{
    Normal = 0,
    Solo = Normal,
    Easy = Normal,
    Daily,
    Fetched,
}

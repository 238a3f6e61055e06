# Sample custom nodes: PromptJoin
NODE_CLASS_MAPPINGS = {
    "PromptJoin": type("PromptJoin", (), {}),
}
